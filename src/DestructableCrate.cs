/*
 * Makes a pickup crate that spins and pulses on a loop and registers itself with the crate tracker
 * while enabled. Damage lowers its hit points, and the hit that brings them to zero or below gives
 * pickups to the first tracked lander, adds a time bonus, plays effects and destroys the crate.
 * Crates still left are removed when the lander round ends.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DestructableCrate : MonoBehaviour
{
    //============================================================================
    // FIELDS
    //============================================================================
    
    public GameObject CrateObj;
    public float HP = 1f;
    public float MaxHp = 1f;
    /// <summary>
    /// Number of pickups given on destruction, each picked at random from PickupPrefabs.
    /// </summary>
    public int PickupCount;
    public GameObject[] PickupPrefabs;
    
    
    //============================================================================
    // MISC FIELDS
    //============================================================================
    
    private Vector3 StartingPosition;
    private Quaternion StartingRotation;
    private Rigidbody Rb;
    
    //============================================================================
    // OVERRIDES
    //============================================================================
    void Start()
    {
        StartingPosition = transform.position;
        StartingRotation = transform.rotation;
        Rb = GetComponent<Rigidbody>();
        // The tweens loop forever on CrateObj, so they last as long as that object does.
        DoAnimationSeq();
        
        EventManager.LanderEvent destroyOnEnd = null;
        GameObject go = this.gameObject;
        // The handler unsubscribes itself on its first run, so it fires at most once per crate.
        destroyOnEnd = lander =>
            {
                if (destroyOnEnd != null)
                {
                    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRoundEnd -= destroyOnEnd;
                }
                // may have died earlier
                if (go == null)
                    return;
                // Unity's null check on go is true once the crate is destroyed, so a crate already
                // broken is not destroyed again.
                Destroy(this.gameObject);
            };
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRoundEnd += destroyOnEnd;
    }
    void DoAnimationSeq()
    {
        if(CrateObj)
        {
            Vector3 rotation = CrateObj.transform.localRotation.eulerAngles;
            rotation.y += 360.0f;
            
            // One full turn every two seconds at constant speed.
            CrateObj.transform.DOLocalRotate(rotation, 2.0f, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetLoops(-1);
            
            
            Vector3 scale = CrateObj.transform.localScale;
            // Pulses between the starting scale and 1.2 times it, each way taking 0.3 seconds.
            CrateObj.transform.DOScale(scale * 1.2f, 0.3f)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }
    
    void OnEnable()
    {
       TypedObjectTracking<DestructableCrate>.OnEnable(this);
       
    }
    void OnDisable()
    {
        TypedObjectTracking<DestructableCrate>.OnDisable(this);
    }
    
    void OnDestroy()
    {
        
    }
    
    //============================================================================
    // METHODS
    //============================================================================
    
    public bool Damage(float amount)
    {
        // A crate already at or below zero ignores further hits and reports false.
        if(HP <= 0)
        {
            return false;
        }
        
        HP -= amount;
        
        // Returns true only on the breaking hit; example: HP 1 taking 0.4 per hit goes 0.6, then
        // 0.2 with a shake each time, then -0.2 and breaks.
        if(HP <= 0)
        {
            // give player the pickups
            var lander = TypedObjectTracking<Lander>.Instances[0];
            for (int i = 0, ilen = PickupCount; i < ilen; i++)
            {
                var pickupTemplate = PickupPrefabs[UnityEngine.Random.Range(0, PickupPrefabs.Length)];
                var go = Instantiate(pickupTemplate, transform.position, Quaternion.identity);

                var pickup = go.GetComponent<Pickup>();
                if (lander != null)
                {
                    var collector = lander.pickupCollectionVolume;
                    collector.Collect(pickup);
                }
            }
            if (lander != null && lander.controller != null)
                lander.controller.DoHapticPulsate(0.75f);

            if(lander != null)
                lander.OnPickupCollectTime(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerWreckingItemTimeBonus);
            AudioManager.PlayEvent("bear_crate_smash", transform.position);
            ParticleManager.PlayEffect("CrateExplode", transform.position); 
            Destroy(gameObject);
            return true;
        }
        else
        {
            // A hit that does not break the crate gives a short rotation shake instead.
            transform.DOShakeRotation(0.1f, 40.0f, 8, 90.0f, false);
            return false;
        }
    }
}
