/*
 * Waits a random 2.5–3.5 seconds, then spawns bears at randomly chosen child nodes until a share
 * of the child count has been placed. Nodes that already hold something on the Friendly layer are
 * skipped. Each bear pops in with a scale tween and a particle effect.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class BearSpawn : MonoBehaviour
{
    public float populatedRatio = 0.5f;
    public void OnEnable()
    {
        StartCoroutine(DoSpawnInitialPopulation());
    }
    private IEnumerator DoSpawnInitialPopulation()
    {
        yield return new WaitForSeconds(1.5f + UnityEngine.Random.Range(1f, 2f));
        // The product is truncated: 5 children at 0.5 gives 2.5, which becomes 2. With no children
        // the loop never runs.
        var bearCount = (int)(transform.childCount * populatedRatio);
        while (bearCount > 0)
        {
            // Pick a random point spawn node
            var child = transform.GetChild(UnityEngine.Random.Range(0, transform.childCount));
            var pos = child.transform.position;
            var rot = Quaternion.LookRotation(UnityEngine.Random.onUnitSphere.FlattenXZ().SafeNormalize(), Vector3.up);
            Collider[] colliders = new Collider[8];
            int mask = LayerMask.GetMask("Friendly");
            var res = Physics.OverlapSphereNonAlloc(pos, 0.5f, colliders, mask);
            // Skips nodes already holding a Friendly collider; while every node is blocked it
            // retries each frame.
            if (res <= 0)
            {
                // Spawn it
                var bear = PrefabManager.Instantiate(PrefabNames.Bear, pos, rot, null);
                // Starting from zero scale lets the OutBack ease overshoot slightly before it
                // settles at full size.
                bear.transform.localScale = Vector3.zero;
                bear.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                var pfxOffset = bear.transform.position + Vector3.up * 1f;
                ParticleManager.PlayEffect("BearSpawn", pfxOffset);
                bearCount--;
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                yield return null;
            }
        }
    }
}
