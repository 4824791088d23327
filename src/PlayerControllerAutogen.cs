/*
 * On enable, moves this controller object under the player's movable rig. It then attaches the
 * PlayerControllerInput subclass that matches the detected device, gives that input the rig, and
 * registers the object's PlayerController with Player.
 */
using UnityEngine;

public class PlayerControllerAutogen : MonoBehaviour
{
	private void OnEnable()
	{
		HardwareSetup.DeviceType deviceType = HardwareSetup.GetInputDevice();
		Debug.LogFormat("PlayerControllerAutogen: adding controller for '{0}'...", deviceType);

		// Player.Instance is set only in Player.Awake, so that Awake must have run before this.
		Player player = Player.Instance;
		PlayerMoveableRig rig = player.gameObject.GetComponentInChildren<PlayerMoveableRig>();
		transform.SetParent(rig.transform, false);

		PlayerControllerInput inputImp = null;
		if (deviceType == HardwareSetup.DeviceType.OCULUS)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputOculus>();
		}
		else if (deviceType == HardwareSetup.DeviceType.STEAMVR)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputVive>();
		}
		else if (deviceType == HardwareSetup.DeviceType.GAMEPAD)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputGamepad>();
		}
		else if (deviceType == HardwareSetup.DeviceType.DAYDREAM)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputDaydream>();
		}
		else if (deviceType == HardwareSetup.DeviceType.OCULUSGO)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputOculusGo>();
		}
		else if (deviceType == HardwareSetup.DeviceType.WAVE)
		{
			inputImp = gameObject.AddComponent<PlayerControllerInputWave>();
			// Wave devices are parented again, under the rig's WaveVR head node, which replaces
			// the earlier parenting.
			transform.SetParent(rig.transform.Find("WaveVR(Clone)/head"), false);
		}
		else
		{
			// Any other device type falls back to gamepad input.
			inputImp = gameObject.AddComponent<PlayerControllerInputGamepad>();
		}

		inputImp.movableRig = rig;
		player.AddController(gameObject.GetComponent<PlayerController>());
	}
}
