/*
 * Shows a white "BEAR" popup above the object on delivery; subclasses may override.
 */
using UnityEngine;

public class BearDelivery : MonoBehaviour
{
    public BearDelivery()
    {
    }

    public virtual void OnDeliver()
    {
        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "BEAR", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
    }
}
