/*
 * A searchlight car variant that circles a fixed world point instead of shuttling between two
 * offsets, turning to face the centre as it goes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
public class SearchlightCarCircle : SearchlightCar
{
    public Vector3 TargetCenter;
    public float Distance;
    public float TimeOffset;

    protected override IEnumerator HandlePatrol()
    {
        while (true)
        {
            yield return null;
            // The phase value grows with Time.time·Speed, and TimeOffset shifts it, wrapped at
            // 360. Position and facing both ease toward their targets with factor dt·10, and
            // unlike the base patrol the spotlight rotation is not reset.
            Vector3 offset = VectorExtension.UnitCircleXZ((Time.time * Speed + TimeOffset) % 360) * Distance;
            Vector3 targetPosition = TargetCenter + offset;
            Vector3 posLerp = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * 10f);
            transform.position = posLerp;

            Vector3 lookAtDir = (TargetCenter - transform.position).normalized;
            Quaternion lookTarget = Quaternion.LookRotation(lookAtDir, Vector3.up);
            Quaternion lookLerp = Quaternion.Slerp(transform.rotation, lookTarget, Time.deltaTime * 10f);
            transform.rotation = lookLerp;
        }
    }
}
