/*
 * Animates a tower joint that bobs up and down and slowly turns to face the lander in the
 * horizontal plane. A coroutine started on enable drives both motions and is restarted on every
 * height-change event. Before restarting, the joint's tweens are killed and its local position is
 * restored from the value captured in Start.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class TaxiStop : MonoBehaviour
{
    public Transform tfmTowerJoint;
    /// <summary>
    /// Captured once in Start and written back on each height change, before the coroutine resets
    /// the position again.
    /// </summary>
    Vector3 towerJointLocalStart;

    public void Start()
    {
        if (tfmTowerJoint != null)
        {
            towerJointLocalStart = tfmTowerJoint.localPosition;
        }
    }

    public void OnEnable()
    {
        EventManager.Instance.EventHeightChange += OnHeightChange;
        
        StartCoroutine(DoFollowPlayer());
    }

    public void OnDisable()
    {
        EventManager.Instance.EventHeightChange -= OnHeightChange;
    }

    public void OnHeightChange()
    {
        // Stops the endless tracking loop so that only one copy of DoFollowPlayer runs after the
        // restart.
        StopAllCoroutines();
        if (tfmTowerJoint != null)
        {
            tfmTowerJoint.DOKill();
            tfmTowerJoint.localPosition = towerJointLocalStart;
        }
        StartCoroutine(DoFollowPlayer());
    }

    IEnumerator DoFollowPlayer()
    {
        yield return null;
        if (tfmTowerJoint == null)
        {
            yield break;
        }
        // Instances[0] requires at least one tracked Lander after the one-frame wait.
        var lander = TypedObjectTracking<Lander>.Instances[0];

        // Set up a constant slow bob
        tfmTowerJoint.DOComplete();
        // The bob yoyos between 4.580255 and 4.780255 local Y over 2 s each way, from a hard-coded
        // position that takes over from the one captured in Start.
        float startY = 4.580255f;
        tfmTowerJoint.localPosition = new Vector3(-7.272202f, startY, 0f);
        tfmTowerJoint.DOLocalMoveY(startY + 0.2f, 2f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);

        // Track player position smoothly
        while (true)
        {
            Vector3 dirToLander = lander.transform.position - tfmTowerJoint.position;
            // Flattening to XZ turns the joint only about the vertical axis, and the fallback to
            // forward covers a lander straight above, where the flattened vector has zero length.
            dirToLander = VectorExtension.SafeNormalizeOr(dirToLander.FlattenXZ(), Vector3.forward);

            Quaternion goalRot = Quaternion.LookRotation(dirToLander) * Quaternion.Euler(0f, -90f, 0f);
            // Moves 3% of the remaining angle each frame, so the rate depends on frame rate; for
            // example, a 90° gap shrinks to about 87.3° after one frame.
            tfmTowerJoint.rotation = Quaternion.Slerp(tfmTowerJoint.rotation, goalRot, 0.03f);

            yield return null;
        }
    }
}
