// Honey, coin bursts, honey pots and crates collected through the lander's collection volume; the pickup counter.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PickupTests : LanderWorld
{
    static int Money => GameStatusManager.Instance.money;
    static GameObject Orb() => PickupPrefab<PickupHoney>("PfbPickupHoneyOrb", 1);

    [Fact] // Honey swept by the lander's volume adds its money and time and goes.
    public void HoneySweptByLanderAddsItsMoneyAndTime()
    {
        BuildScene();
        StartRound();
        var honey = Spawn<PickupHoney>(PickupPrefab<PickupHoney>("PfbPickupHoneyOrb", 5, 3), new Vector3(0, 0, 20));
        float ends = GameStatusManager.Instance.RoundEnds;
        FlyTo(new Vector3(0, 0, 30));
        EngineHost.Step(20);
        Assert.True(honey == null);
        Assert.Equal(5, Money);
        Assert.Equal(ends + 3, GameStatusManager.Instance.RoundEnds);
    }

    [Fact] // A pickup the lander refuses, met first in one sweep, leaves the honey behind it collectable.
    public void RefusedPickupDoesNotStopTheRestOfTheSweep()
    {
        BuildScene();
        StartRound();
        var refused = Spawn<Pickup>(PickupPrefab<Pickup>("Briefcase", 7), new Vector3(0, 0, 10));
        var honey = Spawn<PickupHoney>(Orb(), new Vector3(0, 0, 20));
        lander.transform.position = new Vector3(0, 0, 30);
        EngineHost.Step(20);
        Assert.True(honey == null);
        Assert.False(refused.collected);
        Assert.Equal(1, Money);
    }

    [Fact] // A coin burst turns into ten honey orbs, all collected.
    public void CoinBurstSpawnsAndCollectsItsOrbs()
    {
        BuildScene(Orb());
        StartRound();
        var burst = Spawn<PickupHoneyBurstCoins>(PickupPrefab<PickupHoneyBurstCoins>("Burst"), new Vector3(0, 0, 20));
        FlyTo(new Vector3(0, 0, 30));
        EngineHost.Step(20);
        Assert.True(burst == null);
        Assert.Equal(10, Money);
        Assert.Empty(TypedObjectTracking<PickupHoney>.Instances);
    }

    [Fact] // A crate shakes off a light hit; broken, it gives its honey pot (which spawns 3 to 5 honey) and the time bonus.
    public void CrateBrokenByDamageGivesItsPickupsAndTimeBonus()
    {
        var pot = PickupPrefab<PickupHoneyPot>("PfbPickupHoneyPot");
        var potPickup = pot.GetComponent<PickupHoneyPot>();
        potPickup.honeyPot = Child(pot, "Pot");
        potPickup.pfbPickupReward = Orb();
        BuildScene();
        StartRound();
        var crate = new GameObject("Crate", typeof(DestructableCrate)).GetComponent<DestructableCrate>();
        crate.PickupCount = 1;
        crate.PickupPrefabs = new[] { pot };
        float ends = GameStatusManager.Instance.RoundEnds;
        Assert.False(crate.Damage(0.5f));
        Assert.True(crate.Damage(0.5f));
        Assert.False(crate.Damage(1f));
        EngineHost.Step(20);
        Assert.True(crate == null);
        Assert.InRange(Money, 3, 5);
        Assert.Empty(TypedObjectTracking<Pickup>.Instances);
        Assert.Equal(ends + GameSettings.Instance.PassengerWreckingItemTimeBonus, GameStatusManager.Instance.RoundEnds);
    }

    [Fact] // Each point fills its own slot's full icon and counts up the text.
    public void PickupUiFillsTheSlotOfEachPoint()
    {
        var ui = Object.Instantiate(Build(() =>
        {
            var go = new GameObject("PickupUI", typeof(PickupUI));
            var p = go.GetComponent<PickupUI>();
            p.iconsEmpty = Child(go, "Empty").transform;
            p.iconsFull = Child(go, "Full").transform;
            p.CountText = Child(go, "Text", typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            for (int i = 0; i < 3; i++) { Child(p.iconsEmpty.gameObject, "E" + i); Child(p.iconsFull.gameObject, "F" + i); }
            return go;
        })).GetComponent<PickupUI>();
        ui.SetSlotsCount(3);
        ui.AddPoint();
        ui.AddPoint();
        Assert.Equal(new[] { true, true, false }, new[] { 0, 1, 2 }.Select(i => ui.iconsFull.GetChild(i).gameObject.activeSelf));
        Assert.Equal(new[] { false, false, true }, new[] { 0, 1, 2 }.Select(i => ui.iconsEmpty.GetChild(i).gameObject.activeSelf));
        Assert.Equal("2/3", ui.CountText.text);
    }
}
