// The missions' rules: Basket, Police chase, Artist, StopGo and OnFire.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The passenger and to fields are set by Mission and used by Hold and the tests.
/// </summary>
public class Missions2Tests : DeliveryScene
{
    BearPassenger passenger;
    DropoffZone to;

    // The scene with the mission's passenger (filled once the lander's winch prefab exists), picked up at the zone given an order.
    T Mission<T>(Action<GameObject, T> fill, Action scene = null) where T : BearPassenger
    {
        CoinPrefab();
        // The PrefabNames member must have the same name as the passenger type, or Enum.Parse
        // throws.
        var name = (PrefabNames)Enum.Parse(typeof(PrefabNames), typeof(T).Name);
        var pfb = PassengerPrefab<T>(name);
        BuildScene(pfb);
        var audio = AudioManager.Instance;
        // Adds a "collect_coin" event that reuses the clips of the first registered event.
        audio.Events = audio.Events.Append(new AudioEvent { Name = "collect_coin", Clips = audio.Events[0].Clips }).ToArray();
        // fill edits the already registered prefab in place, so the callback returns the same pfb
        // object.
        EngineHost.BuildPrefab(() => { fill(pfb, pfb.GetComponent<T>()); return pfb; });
        scene?.Invoke();
        // The same order goes to two zones 80 units apart; one becomes the pickup and the
        // passenger's drop-off is read back as to.
        var order = new[] { OrderPrefab<BearOrder>(name, name) };
        Zone(new Vector3(40, 0, 0), order);
        Zone(new Vector3(-40, 0, 0), order);
        StartGame();
        // Waits until one of the two zones is ready for pickup, then picks up the passenger there.
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        passenger = PickUp(Zones.Single(z => z.Status == DropoffStatus.PickupReady));
        to = passenger.Dropoff;
        return (T)passenger;
    }

    static Material Mat() => new Material((Shader)null);

    // The lander at pos with the passenger hanging 2 below it: the winch chain's hold, as no joint solver runs here.
    void Hold(Vector3 pos)
    {
        Lander.transform.position = pos;
        passenger.transform.position = pos + Vector3.down * 2;
        // Velocity is cleared every frame so physics does not carry the passenger away between
        // Hold calls.
        passenger.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    /// <summary>
    /// Hold runs before each check, so the pose is set again every frame until the condition holds.
    /// </summary>
    void Fly(Vector3 pos, Func<bool> until) => StepUntil(() => { Hold(pos); return until(); });

    void Fly(Vector3 pos, int frames)
    {
        // Hold runs before each of the given number of steps.
        while (frames-- > 0) { Hold(pos); EngineHost.Step(); }
    }

    [Fact] // Babies with open parachutes are pulled into the basket, a caught one no more; the third catch opens the drop-off.
    public void BasketOpensTheDropoffAfterThreeCaughtBabies()
    {
        var p = Mission<BearPassengerBasket>((go, b) =>
        {
            // The spawner is an empty object, and the winch reuses the lander's weapon prefab.
            b.PfbItemSpawner = Child(null, "Spawner");
            b.PfbWinch = Lander.pfbWeapon;
            var basket = Child(go, "Basket", typeof(SphereCollider), typeof(BasketForBear));
            basket.GetComponent<SphereCollider>().isTrigger = true;
            // The basket reacts only to the Interactive layer, which is the layer the baby prefab
            // below is put on.
            basket.GetComponent<BasketForBear>().ItemMask = LayerMask.GetMask("Interactive");
            b.Basket = basket.transform;
        });
        var baby = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("Baby", typeof(Rigidbody), typeof(SphereCollider), typeof(ConnectionSlotHost), typeof(BearBabyPickup)) { layer = Layer("Interactive") };
            go.GetComponent<BearBabyPickup>().Parachute = Child(go, "Parachute").transform;
            Child(go, "Model", typeof(Animator));
            go.GetComponent<ConnectionSlotHost>().hostFemale = Add<ConnectionSlotFemale>(go, "Slot");
            return go;
        });
        var pos = Lander.transform.position;
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(DropoffStatus.DropoffPending, to.Status);
            // Each baby appears 8 units to the side of the basket and 3 units above it.
            var body = Object.Instantiate(baby, p.Basket.position + new Vector3(8, 3, 0), Quaternion.identity).GetComponent<Rigidbody>();
            // Waits for the catch count to reach i + 1, lets 25 frames pass, and then requires the
            // velocity to change by at most 1 over one frame.
            Fly(pos, () => p.AlreadyCollectedIndex == i + 1);
            Fly(pos, 25);
            var v = body.velocity;
            Fly(pos, 1);
            Assert.InRange((body.velocity - v).magnitude, 0f, 1f);
        }
        WaitDropoffReady(to);
        // Unity's == null is true once the basket object has been destroyed.
        Assert.True(p.Basket == null);
        AssertNoExceptions();
    }

    [Fact] // The robber held in the spotlight 3.5 s is towed on the police winch; losing it first starts the count again.
    public void PoliceTowsTheRobberHeldInTheSpotlight()
    {
        var p = Mission<BearPassengerPoliceChaseRobber>((go, c) =>
        {
            // The robber floats, since its gravity is off, and gets a female connection slot for
            // the winch.
            var robber = c.PfbBanditToChase = Child(null, "Robber", typeof(Rigidbody), typeof(BoxCollider), typeof(ConnectionSlotHost), typeof(CivilianVehicleRaccoonChase));
            robber.GetComponent<Rigidbody>().useGravity = false;
            robber.GetComponent<ConnectionSlotHost>().hostFemale = Add<ConnectionSlotFemale>(robber, "Slot");
            c.PfbWinch = Lander.pfbWeapon;
            c.Spotlight = Child(go, "Spotlight").transform;
            c.MagnetRenderer = Add<MeshRenderer>(go, "Magnet");
            c.MagnetRenderer.sharedMaterial = Mat();
            var eye = Add<SpotlightPoliceChaseRobber>(go, "Eye");
            eye.RobberMask = LayerMask.GetMask("Default");
            eye.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            // The eye is a trigger of radius 6 that looks for the Default layer.
            eye.GetComponent<SphereCollider>().radius = 6;
        }, () => Child(null, "Car", typeof(Rigidbody), typeof(BoxCollider), typeof(CivilianVehicle)).GetComponent<Rigidbody>().isKinematic = true);
        var car = Object.FindObjectOfType<CivilianVehicleRaccoonChase>();
        // Hovers 2 units to the side of the robber and 2 units above it.
        var at = car.transform.position + new Vector3(2, 2, 0);
        Fly(Lander.transform.position, 25);
        Fly(at, 100);
        Assert.True(p.Spotlight.gameObject.activeSelf);
        // Moving 30 units away for 50 frames must turn the spotlight off again.
        Fly(at + Vector3.right * 30, 50);
        Assert.False(p.Spotlight.gameObject.activeSelf);
        at = car.transform.position + new Vector3(2, 2, 0);
        // After the count starts again, 150 frames over the robber are not yet enough to tow it;
        // 40 more frames are.
        Fly(at, 150);
        Assert.Null(p.GetComponentInChildren<LanderWinch>());
        Fly(at, 40);
        Assert.Same(car.gameObject, p.GetComponentInChildren<LanderWinch>().heldObject);
        WaitDropoffReady(to);
        AssertNoExceptions();
    }

    [Fact] // The drop-off opens only once the passenger has touched every canvas spawned over the nearest zones.
    public void ArtistOpensTheDropoffWhenEveryCanvasIsPainted()
    {
        var p = Mission<BearPassengerArtist>((go, a) =>
        {
            a.StampTexture = new Texture2D(16, 16);
            var canvas = Child(null, "Canvas", typeof(BoxCollider), typeof(ArtistCanvas));
            canvas.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.05f);
            var ac = canvas.GetComponent<ArtistCanvas>();
            ac.PassengerMask = LayerMask.GetMask("Friendly");
            ac.SelfMask = LayerMask.GetMask("Default");
            ac.CanvasRenderer = Add<MeshRenderer>(canvas, "Mesh");
            ac.CanvasRenderer.sharedMaterial = Mat();
            a.PfbCanvas = canvas;
        });
        // Only two zones exist, so asking for three nearest zones returns two.
        Assert.Equal(2, TypedObjectTracking<DropoffZone>.FindClosest(p.transform.position, 3).Count);
        var pos = Lander.transform.position;
        Fly(pos, () => Object.FindObjectsOfType<ArtistCanvas>().Length == 2);
        foreach (var canvas in Object.FindObjectsOfType<ArtistCanvas>())
        {
            // Waits 75 frames over the start point first; with nothing painted, the drop-off must
            // still be pending.
            Fly(pos, 75);
            Assert.Equal(DropoffStatus.DropoffPending, to.Status);
            // Hovers 2 units above the canvas, so the passenger hanging 2 below the lander reaches
            // it.
            Fly(canvas.transform.position + Vector3.up * 2, () => canvas.WrittenTo);
        }
        WaitDropoffReady(to);
        AssertNoExceptions();
    }

    [Fact] // Standing still through STOP and moving 15 units a second through GO earn a second and switch the phase; the fifth switch opens the drop-off.
    public void StopGoOpensTheDropoffAfterFivePhaseSwitches()
    {
        var p = Mission<BearPassengerStopGo>((go, s) =>
        {
            s.TrafficLight = Add<MeshRenderer>(go, "Light");
            s.TrafficLight.sharedMaterial = Mat();
            s.UIParent = Child(go, "UI").transform;
            s.MeterForeground = Add<Image>(go, "Meter");
            s.MeterSlider = Add<Slider>(go, "Slider");
            s.InstructionText = Add<TextMeshPro>(go, "Text");
        });
        var phases = new List<string>();
        var pos = Lander.transform.position;
        var ends = GameStatusManager.Instance.RoundEnds;
        StepUntil(() =>
        {
            // Records the instruction text each time it changes, so the list ends up with one
            // entry per phase.
            if (phases.LastOrDefault() != p.InstructionText.text) phases.Add(p.InstructionText.text);
            // During GO the lander moves one unit per frame; during STOP it is held in place.
            if (p.InstructionText.text == "GO!") pos += Vector3.right;
            Hold(pos);
            return to.Status == DropoffStatus.DropoffReady;
        });
        Assert.Equal(new[] { "STOP!", "GO!", "STOP!", "GO!", "STOP!" }, phases);
        // RoundEnds must grow by 4, one second for each change between the recorded phases,
        // compared to 3 decimal places.
        Assert.Equal(4, GameStatusManager.Instance.RoundEnds - ends, 3);
        AssertNoExceptions();
    }

    [Fact] // A second in a wind zone drains the fire and opens the drop-off, time outside does not count; the timer eases under the lander once.
    public void OnFireOpensTheDropoffOnceTheWindDrainsTheFire()
    {
        var p = Mission<BearPassengerOnFire>((go, f) =>
        {
            f.FireParticles = Add<ParticleSystem>(go, "Fire");
            f.TimerSlider = Add<Slider>(go, "Slider");
            f.TfmTimer = Child(go, "Timer").transform;
        });
        var pos = Lander.transform.position;
        // After 12 frames the timer sits between 0.15 and 0.35 units from the point 3 below the
        // lander, not exactly on it.
        Fly(pos, 12);
        Assert.InRange(Vector3.Distance(p.TfmTimer.position, pos + Vector3.down * 3), 0.15f, 0.35f);
        var wind = Add<WindmillWindZone>(null, "Wind");
        // The wind zone is a 6-unit trigger box centred 15 units to the side and filtered to the
        // Friendly layer.
        wind.transform.position = pos + Vector3.right * 15;
        wind.PassengerMask = LayerMask.GetMask("Friendly");
        wind.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        wind.GetComponent<BoxCollider>().size = Vector3.one * 6;
        // 30 frames with the passenger at the wind zone's centre are not enough on their own to
        // open the drop-off.
        Fly(wind.transform.position + Vector3.up * 2, 30);
        // 150 frames away from the wind must leave the drop-off pending.
        Fly(pos, 150);
        Assert.Equal(DropoffStatus.DropoffPending, to.Status);
        Fly(wind.transform.position + Vector3.up * 2, () => to.Status == DropoffStatus.DropoffReady);
        AssertNoExceptions();
    }
}
