/*
 * Recycles an object by adding 100 to the player's money, showing a "RECYCLE" popup above the
 * recycler and destroying the object.
 */
using UnityEngine;

[SelectionBase]
public class Recycler : MonoBehaviour
{
    public void Recycle(GameObject obj)
    {
        SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money += 100;
        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "RECYCLE", Color.green, 0.8f)
            .Lift(2.5f, 1.35f)
            .Timer(1.5f);
        Destroy(obj);
    }
}
