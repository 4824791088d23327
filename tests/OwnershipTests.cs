// The Oculus Go ownership check.
using System.Collections.Generic;
using Oculus.Platform;
using UnityEngine;
using Xunit;

public class OwnershipTests : WorldTest
{
    /// <summary>
    /// Collects the message of every Error-type log entry once Check has run; the not-entitled test
    /// looks for the exit message here and the entitled test expects it to stay empty.
    /// </summary>
    readonly List<string> errors = new List<string>();

    /// <summary>
    /// Notify is created inactive and parented to the AntiPiracy object before the manager is
    /// added, so the child is already in place when the manager's component starts; two frames run
    /// before the child is returned.
    /// </summary>
    GameObject Check(bool entitled)
    {
        Application.logMessageReceived += (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
        Entitlements.StandInSetEntitled(entitled);
        var go = new GameObject("AntiPiracy");
        var notify = new GameObject("Notify");
        notify.SetActive(false);
        notify.transform.SetParent(go.transform);
        go.AddComponent<AntiPiracyManagerOculusGo>();
        EngineHost.Step(2);
        return notify;
    }

    [Fact]
    public void NotEntitledShowsNotifyThenQuitsAfterFiveSeconds()
    {
        var notify = Check(false);
        Assert.Contains("Error: User does not own the game. Exiting.", errors);
        Assert.True(notify.activeSelf);
        // 240 frames leave the app running and 20 more make it quit, bracketing when the exit
        // happens; Notify is inactive again by then.
        EngineHost.Step(240);
        Assert.False(EngineHost.HasQuit);
        EngineHost.Step(20);
        Assert.True(EngineHost.HasQuit);
        Assert.False(notify.activeSelf);
    }

    [Fact]
    public void EntitledByTheTestsOwnCallDoesNothing()
    {
        var notify = Check(true);
        EngineHost.Step(300);
        Assert.Empty(errors);
        Assert.False(notify.activeSelf);
        Assert.False(EngineHost.HasQuit);
    }
}
