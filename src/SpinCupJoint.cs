/*
 * Each frame, rotates this object by Euler angles along its up direction captured at Start, scaled
 * by Speed and frame time.
 */
using UnityEngine;

public class SpinCupJoint : MonoBehaviour
{
    private Vector3 Axis;

    public float Speed = 5f;

    void Start()
    {
        Axis = transform.up;
    }

    void Update()
    {
        transform.Rotate(Axis * Time.deltaTime * Speed, Space.World);
    }
}
