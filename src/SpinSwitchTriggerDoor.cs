/*
 * A refinery station fed by a conveyor belt. A rocket piece reaching its trigger is shrunk away,
 * the spin platform sinks and returns, and the piece's refined prefab is spawned at tfmOutput. The
 * refining flag and the stopped belt hold back further pieces for about 10 seconds (7 + 0.5 +
 * 2.5). Then the belt restarts and a READY popup appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

[SelectionBase]
public class SpinSwitchTriggerDoor : MonoBehaviour
{
    public Transform tfmOutput;
    public Transform tfmSpinPlatform;
    public Transform tfmSpinPlatformDown;

    public SpinSwitch spinSwitch;

    public ConveyorBelt conveyerBelt;

    bool refining;

    public void OnEnable()
    {

    }

    public void OnTriggerEnter(Collider collider)
    {
        if (refining)
            return;

        int layer = LayerMask.GetMask("RocketPiece");
        if (collider.gameObject.IsInLayerMask(layer) == false)
            return;


        var rocketPiece = collider.GetComponent<RocketPiece>();
        if (rocketPiece == null)
            return;

        OnRefine(rocketPiece.gameObject);
    }

    /// <summary>
    /// Reusing the enter logic picks up a piece already resting in the trigger once refining ends.
    /// </summary>
    public void OnTriggerStay(Collider collider)
    {
        OnTriggerEnter(collider);
    }

    public void OnRefine(GameObject obj)
    {
        refining = true;
        conveyerBelt.enabled = false;
        obj.DisableCollidersInChildren();
        obj.GetComponent<Rigidbody>().isKinematic = true;
        // The object must have a Rigidbody on itself; with colliders off it shrinks to zero over
        // 0.25 s and is destroyed.
        obj.transform.DOScale(Vector3.zero, 0.25f).OnComplete(() =>
        {
            Destroy(obj);
        });

        var rocketPiece = obj.GetComponent<RocketPiece>();
        if (rocketPiece == null)
            return;

        var refinedPrefab = rocketPiece.pfbRefined;
        StartCoroutine(DoSpawnRefined(refinedPrefab));
    }

    IEnumerator DoSpinning()
    {
        float angle = 0;
        while (true)
        {
            angle += 2 * Time.deltaTime;
            tfmSpinPlatform.transform.Rotate(Vector3.up, angle);
            yield return null;
        }
    }

    IEnumerator DoSpawnRefined(GameObject prefab)
    {
        GamePopupMessage.Popup(this.transform.position + Vector3.up * 0.5f, "REFINING", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
        // contents go down
        var spinSrc = tfmSpinPlatform.position;
        var spinDst = tfmSpinPlatformDown.position;
        // The 5 s descent and the 0.5 s return, delayed by 7 s, are both queued now. The coroutine
        // waits the same 7 s, resets the platform's local rotation over 0.5 s, and spawns once
        // both finish.
        tfmSpinPlatform.DOMove(spinDst, 5, false);

        tfmSpinPlatform.DOMove(spinSrc, 0.5f, false).SetDelay(7);
        yield return new WaitForSeconds(7);
        tfmSpinPlatform.DOLocalRotate(Vector3.zero, 0.5f);
        yield return new WaitForSeconds(0.5f);

        var refined = Instantiate(prefab);
        refined.transform.position = tfmOutput.position;
        refined.transform.rotation = tfmOutput.rotation;

        yield return new WaitForSeconds(2.5f);
        refining = false;
        conveyerBelt.enabled = true;
        GamePopupMessage.Popup(this.transform.position + Vector3.up * 0.5f, "READY", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
    }
}
