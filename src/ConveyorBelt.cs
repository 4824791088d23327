/*
 * Keeps a belt body in place while giving it forward motion along its forward axis every physics
 * step, at speed units per second.
 */
using UnityEngine;

public class ConveyorBelt : MonoBehaviour
{
    //============================================================================
    // POSTFIELD INFO
    //============================================================================

    private Rigidbody body;
    public float speed = 2f;

    //============================================================================
    // METHODS
    //============================================================================

    public void OnEnable()
    {
        body = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        // Setting the position directly moves the body back without motion, then MovePosition
        // moves it forward by the same amount, so its net position stays the same each step.
        body.position -= transform.forward * speed * Time.deltaTime;
        body.MovePosition(body.position + transform.forward * speed * Time.deltaTime);
    }

}
