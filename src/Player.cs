/*
 * Holds the player's rig, head, camera and controller slots behind a static Instance; each added
 * controller fills the first empty slot of a fixed-size array.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	public static Player Instance;

	public PlayerMoveableRig movableRig;
	public Transform head;
	public Camera mainCamera;
	public PlayerController[] playerControllers;

	public void Awake()
	{
		Instance = this;
		mainCamera = Camera.main;
	}

	public void AddController(PlayerController controller)
	{
		for (int i = 0; i < playerControllers.Length; i++)
		{
			if (playerControllers[i] == null)
			{
				playerControllers[i] = controller;
				return;
			}
		}
		// When no slot is free, an error is logged and the controller is dropped.
		Debug.LogError("Already two controllers!");
	}
}
