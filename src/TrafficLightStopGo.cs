/*
 * Repeatedly shrinks a model to 10% scale and grows it back. cycleOffset delays the first cycle,
 * cycleTimeOn is the full-size hold and cycleTimeOff the shrunk hold.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

[SelectionBase]
public class TrafficLightStopGo : MonoBehaviour
{
    public float cycleTimeOn;
    public float cycleTimeOff;
    public float cycleOffset;
    public Transform tfmModel;

    public void OnEnable()
    {
        StartCoroutine(DoCycle());
    }

    public IEnumerator DoCycle()
    {
        yield return new WaitForSeconds(cycleOffset);
        while (true)
        {
            yield return new WaitForSeconds(cycleTimeOn);
            // Killing first keeps a still-running 0.25 s scale tween from overlapping the new one.
            tfmModel.DOKill();
            tfmModel.DOScale(0.1f, 0.25f);
            yield return new WaitForSeconds(cycleTimeOff);
            tfmModel.DOKill();
            tfmModel.DOScale(1.0f, 0.25f);
        }
    }
}
