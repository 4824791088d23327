/*
 * An empty marker component that PlayerControllerAutogen looks up and registers with Player.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerController : MonoBehaviour
{
}
