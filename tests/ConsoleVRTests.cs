// The VR console's command menu, opened and used through a SteamVR controller.
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;

public class ConsoleVRTests : WorldTest
{
    [Fact]
    public void GripAndTrackpadOpenMenuAndTriggerRunsCommand()
    {
        Boot();
        // An earlier test's collecting thread may fill the command list at once: wait for the start-up states too.
        StepUntil(() => ConsoleCommands.Commands.Count > 0 && GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        var controller = new GameObject("Controller");
        var helper = new GameObject("Helper");
        helper.transform.SetParent(controller.transform);
        new GameObject("HoldPoint").transform.SetParent(helper.transform);
        // The controller is connected as index 1, the same index the test then fetches and drives.
        controller.AddComponent<PlayerControllerInputVive>().OnConnected(1);
        controller.AddComponent<PlayerControllerLander>().TriggerBone = controller.transform;
        var device = SteamVR_Controller.Input(1);
        device.connected = true;
        // Grip and touchpad held together must open the menu after one frame.
        device.SetPress(EVRButtonId.k_EButton_Grip, true);
        device.SetPress(EVRButtonId.k_EButton_SteamVR_Touchpad, true);
        EngineHost.Step();

        var root = ConsoleVR.Instance.Root.transform;
        Assert.True(root.gameObject.activeSelf);
        // The menu root holds one child per command, in command order and named after it; the
        // state.tutorial button shows the two dot-separated parts as separate labels.
        Assert.Equal(ConsoleCommands.Commands.Select(c => c.name), root.Cast<Transform>().Select(t => t.name));
        var button = root.Find("state.tutorial");
        Assert.Equal(new[] { "state", "tutorial" }, button.GetComponentsInChildren<TMPro.TextMeshPro>().Where(t => t.transform.parent == button).Select(t => t.text));

        device.SetPress(EVRButtonId.k_EButton_SteamVR_Touchpad, false);
        // With the touchpad released, the device is placed so the button lies 3 units along the
        // controller's forward axis; that alone runs nothing until Axis1 is pushed to 1.
        device.position = button.position - controller.transform.forward * 3f;
        EngineHost.Step(3);
        Assert.NotEqual(GameState.Tutorial, GameStateManager.Instance.gameState);
        device.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(1f, 0f));
        EngineHost.Step(2);
        Assert.Equal(GameState.Tutorial, GameStateManager.Instance.gameState);
    }
}
