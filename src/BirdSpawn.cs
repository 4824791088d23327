/*
 * Manages birds perched on landing nodes. Its population coroutine periodically moves a bird
 * between nodes, despawns some and spawns new ones up to a cap built from game settings and the
 * count of tracked DropoffZones. Two parallel lists map each node index to the BirdUnit sitting
 * there. OnEnable destroys this GameObject as soon as it is enabled. The debug methods spawn one
 * bird or send every tracked bird away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class BirdSpawn : MonoBehaviour
{
    public GameObject pfbBird;
    /// <summary>
    /// Indexed in step with landingTransformOccupants. A slot reads as null again once its bird is
    /// destroyed, because Unity's == treats destroyed objects as null.
    /// </summary>
    private List<BirdSpawnNode> landingTransforms;
    private List<BirdUnit> landingTransformOccupants;
    private SphereCollider volume;
    private List<BirdUnit> spawned;
    public void OnEnable()
    {
        Destroy(this.gameObject);
    }
    private IEnumerator DoMaintainPopulation()
    {
        var colliders = new Collider[8];
        var mask = LayerMask.GetMask("Friendly");
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 10f));

            // Swap a location around
            var birbs = TypedObjectTracking<BirdUnit>.Instances.Count;
            // The cap grows with platforms: a base of 10 plus 2 per platform with 3 DropoffZones
            // allows 16 birds.
            var limit = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BirdPopulationGlobalMaxBase + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BirdPopulationGlobalMaxPerPlatform * TypedObjectTracking<DropoffZone>.Instances.Count;
            if (RandomExtension.Roll(0.5f))
            {
                var src = UnityEngine.Random.Range(0, landingTransforms.Count);
                var dst = UnityEngine.Random.Range(0, landingTransforms.Count);
                // A bird moves only from an occupied node to an empty one. Both slots are updated
                // so the table matches the bird's next perch.
                if (src != dst && landingTransformOccupants[src] != null && landingTransformOccupants[dst] == null)
                {
                    var src2 = landingTransformOccupants[src];
                    src2.QueueLandingPositionChange(landingTransforms[dst].transform.position);
                    landingTransformOccupants[src] = null;
                    landingTransformOccupants[dst] = src2;
                }
            }

            // Despawn a random bird
            var despawnChance = birbs >= limit ? 0.1f : 0.01f;
            if (RandomExtension.Roll(despawnChance))
            {
                // Integer Range excludes the top value, so this makes 1 to 4 random picks. Empty
                // nodes are skipped, and the same bird can be picked twice.
                var repeatN = UnityEngine.Random.Range(1, 5);
                for (int i = 0; i < repeatN; ++i)
                {
                    var other = UnityEngine.Random.Range(0, landingTransforms.Count);
                    var other2 = landingTransformOccupants[other];
                    if (other2 != null)
                    {
                        other2.QueueLandingDespawn();
                    }
                }
            }

            // Spawn if possible
            if (RandomExtension.Roll(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BirdPopulationSpawnRate))
            {
                var spawnCount = UnityEngine.Random.Range(1, 5);
                for (int i = 0; i < spawnCount; ++i)
                {
                    // birbs is counted once per pass, so birds spawned in this loop don't count
                    // toward the cap until the next pass.
                    if (birbs < limit)
                    {
                        yield return DoSpawnBird();
                    }
                }
            }
        }
    }
    private IEnumerator DoSpawnBird()
    {
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
        {
            yield break;
        }
        var lt = UnityEngine.Random.Range(0, landingTransforms.Count);
        // An occupied pick ends the attempt instead of trying another node.
        if (landingTransformOccupants[lt] != null)
        {
            yield break;
        }
        var sampledTransform = landingTransforms[lt];
        var pos = sampledTransform.transform.position;
        var rot = Quaternion.LookRotation(UnityEngine.Random.onUnitSphere);
        var bird = UnityEngine.Object.Instantiate(pfbBird, pos, rot);
        var unit = bird.GetComponent<BirdUnit>();
        // doLandSeq makes the bird's Start run its landing loop at this node, and doDespawnOnScare
        // makes the bird leave for good once scared.
        unit.doLandSeq = true;
        unit.doDespawnOnScare = true;
        spawned.Add(unit);
        landingTransformOccupants[lt] = unit;
        yield break;
    }
    public void DebugRequestBird()
    {
        StartCoroutine(DoSpawnBird());
    }
    public void DebugRequestAllFlyAway()
    {
        foreach (var unit in TypedObjectTracking<BirdUnit>.Instances)
        {
            unit.StageFinishFlyAway();
        }
    }
}
