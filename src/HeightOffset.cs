/*
 * Moves this singleton object so that its height sits 18 units below the main camera. A console
 * command triggers the move, as does holding grip on any lander controller for more than 2
 * seconds. After each move it raises EventHeightChange when that event has subscribers.
 */
using System;
using UnityEngine;

public class HeightOffset : SingletonMonoBehaviourOnDemand<HeightOffset>
{
    /// <summary>
    /// Seconds the grip has been held without a break; a frame with no controllers or no grip
    /// pressed resets it to 0.
    /// </summary>
    float heightOffsetCounter = 0;

    [ConsoleCommandAttributeFinalBuild("height.tocamera", "F8")]
    static public void ConsoleDebugHeightToCameraFinal()
    {
        ConsoleDebugHeightToCamera();
    }

    [ConsoleCommandAttribute("height.tocamera", null)]
    static public void ConsoleDebugHeightToCamera()
    {
        ResetHeightToCamera();
    }

    public static void ResetHeightToCamera()
    {
        var pos = Instance.transform.position;
        pos.y = Player.Instance.mainCamera.transform.position.y - 18.0f;

        Instance.gameObject.isStatic = false;
        Instance.transform.position = pos;
        Instance.gameObject.isStatic = true;

        if( SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventHeightChange != null )
        {
            SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventHeightChange();
        }
    }

    public void Update()
    {
        var controllers = TypedObjectTracking<PlayerControllerLander>.Instances;

        if (controllers.Count <= 0)
        {
            heightOffsetCounter = 0;
            return;
        }

        bool touching = false;

        foreach( var controller in controllers )
        {
            if( controller.input.DeviceGetPress(InputActionButton.BTN_RAW_GRIP) )
            {
                touching = true;
            }
        }

        if( touching == false )
        {
            heightOffsetCounter = 0.0f;
            return;
        }

        heightOffsetCounter += Time.deltaTime;
        // Held continuously, the reset repeats every 2 seconds because the counter returns to 0
        // after each one.
        if(heightOffsetCounter > 2.0f)
        {
            ConsoleDebugHeightToCamera();
            heightOffsetCounter = 0.0f;
        }
    }
}
