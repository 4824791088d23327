/*
 * Restarts a quit-monitor coroutine on request and exposes a completion flag.
 */
using System;
using System.Collections;
using UnityEngine;
using Solvanix.Util.Extension;

public class DaydreamQuitMonitor : MonoBehaviour
{
    [NonSerialized]
    public bool daydreamQuitCallCompleted;

    public void StartMonitorQuit()
    {
        // Resets the flag and stops every coroutine on this behaviour first, so repeated calls
        // leave a single monitor running.
        daydreamQuitCallCompleted = false;
        StopAllCoroutines();
        StartCoroutine(DoDaydreamQuitMonitor());
    }

    IEnumerator DoDaydreamQuitMonitor()
    {
        yield break;
    }
}
