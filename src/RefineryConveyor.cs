/*
 * Runs a refinery machine that produces a red or green refined prefab at tfmOutput. An endless
 * production coroutine spawns one item each cycle, and OnRefine spawns an extra one when a
 * RocketPiece is fed in. A two-state switch picks which prefab is used and animates which switch
 * button is pressed. The switch is held in redGreenSwitch and set by the switch trigger scripts
 * through SetSwitch. Objects handed to OnDoor or OnRefine shrink to nothing and are destroyed.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RefineryConveyor : MonoBehaviour
{
    public Transform tfmOutput;
    public GameObject pfbRed;
    public GameObject pfbGreen;
    public Transform tfmSwitchRed;
    public Transform tfmSwitchGreen;

    /// <summary>
    /// Not serialized, so each instance starts at false; true selects pfbRed and false selects
    /// pfbGreen.
    /// </summary>
    [System.NonSerialized]
    public bool redGreenSwitch = false;
    //--------------------------------------------------------
    public void OnEnable()
    {
        // Because the field starts false, the first enable flips it to red and presses the red
        // button.
        SetSwitch(true);

        // Stopping by name first keeps a re-enable from running two production loops; the string
        // form is needed because stopping by name only reaches coroutines started by name.
        StopCoroutine("DoProduction");
        StartCoroutine("DoProduction");
    }

    //--------------------------------------------------------
    public void SetSwitch(bool red)
    {
        // A call with the current state returns here, so a trigger firing again does not restart
        // the button tween.
        if (red == redGreenSwitch)
        {
            return;
        }
        redGreenSwitch = red;

        // Both buttons snap back to rest and their tweens are killed; only the selected one is
        // then pushed 0.35 units down over 0.1 seconds.
        tfmSwitchRed.transform.localPosition = Vector3.zero;
        tfmSwitchGreen.transform.localPosition = Vector3.zero;

        tfmSwitchRed.transform.DOKill();
        tfmSwitchGreen.transform.DOKill();

        if (red)
        {
            tfmSwitchRed.transform.DOLocalMove(Vector3.down * 0.35f, 0.1f);
        }
        else
        {
            tfmSwitchGreen.transform.DOLocalMove(Vector3.down * 0.35f, 0.1f);
        }
    }

    //--------------------------------------------------------
    public void OnDoor(GameObject obj)
    {
        obj.DisableCollidersInChildren();
        // Assumes a Rigidbody; making it kinematic keeps physics from moving it while it shrinks
        // over 0.25 seconds.
        obj.GetComponent<Rigidbody>().isKinematic = true;

        obj.transform.DOScale(Vector3.zero, 0.25f).OnComplete(delegate ()
        {
            Object.Destroy(obj);
        });
    }

    //--------------------------------------------------------
    public void OnRefine(GameObject obj)
    {
        obj.DisableCollidersInChildren();
        obj.GetComponent<Rigidbody>().isKinematic = true;

        obj.transform.DOScale(Vector3.zero, 0.25f).OnComplete(delegate ()
        {
            Object.Destroy(obj);
        });

        // The input is destroyed whatever it is, but only a RocketPiece gives a refined output.
        var script = obj.GetComponent<RocketPiece>();
        if(script == null)
        {
            return;
        }
        // The colour is read now, so switching during the 2-second wait does not change this item;
        // this spawn runs alongside the production loop.
        var prefab = (redGreenSwitch) ? pfbRed : pfbGreen;
        StartCoroutine(DoSpawnRefined(prefab));
    }

    //--------------------------------------------------------
    private IEnumerator DoSpawnRefined(GameObject prefab)
    {
        GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "REFINING",
            Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

        yield return new WaitForSeconds(2f);

        GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "READY",
            Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

        var refined = Instantiate(prefab);
        refined.transform.position = tfmOutput.position;
        refined.transform.rotation = tfmOutput.rotation;
    }

    //--------------------------------------------------------
    private IEnumerator DoProduction()
    {
        while (true)
        {
            // Each cycle is this 5-second wait plus the 2 seconds inside DoSpawnRefined, so with
            // no input one item appears about every 7 seconds.
            yield return new WaitForSeconds(5f);
            var prefab = (redGreenSwitch) ? pfbRed : pfbGreen;
            var it = DoSpawnRefined(prefab);
            // Yielding the enumerator runs the spawn to its end before the next wait starts.
            yield return it;
        }
    }
}
