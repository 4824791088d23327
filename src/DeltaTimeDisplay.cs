/*
 * Shows on a TextMesh the average frame time in milliseconds over the last 30 frames, timed with a
 * Stopwatch around each single-frame yield.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class DeltaTimeDisplay : MonoBehaviour
{
    TextMesh text;
    float[] history;
    int index = 0;

    public void Start()
    {
        text = GetComponent<TextMesh>();
        history = new float[30];
        Application.targetFrameRate = 10000;
        StartCoroutine(DoTiming());
    }

    IEnumerator DoTiming()
    {
        Stopwatch stopwatch = new Stopwatch();

        while (true)
        {
            stopwatch.Start();
            yield return null;
            stopwatch.Stop();

            // Get the delta time
            int ms = (int)stopwatch.ElapsedMilliseconds;

            // Reset the stopwatch
            stopwatch.Reset();

            // Ring buffer of 30 slots that start at zero, so the first frames under-report: a
            // single 20 ms frame averages to about 0.67.
            history[index] = ms;
            index++;
            index %= history.Length;

            float average = 0.0f;
            for (int i = 0; i < history.Length; ++i)
            {
                average += history[i];
            }
            average /= history.Length;

            // Rounded and zero-padded to four digits, e.g. an average of 16.6 shows as "0017".
            text.text = string.Format("{0:0000}", average);
        }
    }
}
