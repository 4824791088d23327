/*
 * Coin-burst pickup that, once hit, spawns ten honey orbs and pulls each one straight into the
 * same collection volume. It plays the coin sound with the shared rising pitch from
 * PickupHoney.NextPickupPitch and shows a "+10" popup that matches the orb count. Any game state
 * change destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class PickupHoneyBurstCoins : Pickup
{
    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed on enable and removed on disable, so a disabled or destroyed burst is not
        // called.
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    public override void OnCollectStart(PickupCollectionVolume volume)
    {
        base.OnCollectStart(volume);

        AudioSource source = AudioManager.PlayEvent("collect_coin", transform.position);
        float pitch = PickupHoney.NextPickupPitch();
        if (source != null)
            source.pitch = pitch;

        for (int i = 0; i < 10; ++i)
        {
            // Transform coin volume into coins
            var go = PrefabManager.Instantiate(PrefabNames.PickupHoneyOrb, transform.position, Quaternion.identity);
            Pickup pickup = go.GetComponent<Pickup>();
            // Collecting through the volume marks each orb collected at once, so the volume's own
            // sweep will not catch it again.
            volume.Collect(pickup);
        }

        GamePopupMessage.Popup(transform.position, "+10", Color.yellow, 2f)
            .Lift(2.5f, 1.35f)
            .Timer(1.5f);

        Destroy(gameObject);
    }

    void OnGameStateChanged(GameState oldState, GameState newState)
    {
        {
            Destroy(gameObject);
        }
    }
}
