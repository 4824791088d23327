// Lander flight on the gamepad rig: take-off, thrust, steering, landing, respawn, damage, frenzy, pickups, winch and cannon.
using UnityEngine;
using Xunit;

public class FlightTests : RigWorld
{
    /// <summary>
    /// The Rewired player named Lander1, whose axes and buttons the tests set directly as if a
    /// gamepad were used.
    /// </summary>
    static Rewired.Player Pad => Rewired.ReInput.players.GetPlayer("Lander1");

    /// <summary>
    /// Builds the scene with an optional lander prefab, runs six frames, then enters the Game state
    /// with the lander still landed.
    /// </summary>
    void Landed(GameObject landerPrefab = null)
    {
        Scene("", landerPrefab);
        EngineHost.Step(6);
        GameStateManager.Instance.ChangeGameState(GameState.Game);
    }

    /// <summary>
    /// Holds the thruster at full until the lander is Flying, then steps one more frame. The
    /// thruster stays held afterwards, so tests that need a fall set it back to 0.
    /// </summary>
    void Fly(GameObject landerPrefab = null)
    {
        Landed(landerPrefab);
        Pad.SetAxis("Thruster", 1f);
        StepUntil(() => lander.landerState == Lander.LanderState.Flying, 2);
        EngineHost.Step(1);
    }

    [Fact]
    public void TriggerTakesOffWhenLanded()
    {
        // Counts take-off events, so the test can check that exactly one fires.
        int takeOffs = 0;
        EventManager.Instance.EventLanderTakeOff += l => takeOffs++;
        Landed();
        Assert.Equal(Lander.LanderState.Landed, lander.landerState);
        // Five landed frames with no thrust must raise no take-off.
        EngineHost.Step(5);
        Assert.Equal(0, takeOffs);
        Pad.SetAxis("Thruster", 1f);
        // Two frames into thrust the state is TakeOff, not yet Flying, and the take-off event is
        // counted only once the lander flies.
        EngineHost.Step(2);
        Assert.Equal(Lander.LanderState.TakeOff, lander.landerState);
        StepUntil(() => lander.landerState == Lander.LanderState.Flying, 2);
        EngineHost.Step(1);
        Assert.Equal(1, takeOffs);
        Assert.False(lander.body.isKinematic);
        // After take-off the body is simulated again, higher than 4.4 and rising faster than 10
        // per second.
        Assert.True(lander.transform.position.y > 4.4f && lander.body.velocity.y > 10f);
    }

    [Fact]
    public void ThrustLiftsTheFallingLander()
    {
        Fly();
        Pad.SetAxis("Thruster", 0f);
        // With the thruster released the lander falls, and the last trigger thrust reads 0.
        StepUntil(() => lander.body.velocity.y < -1f, 3);
        Assert.Equal(0f, lander.GetLastTriggerThrust());
        Pad.SetAxis("Thruster", 1f);
        StepUntil(() => lander.body.velocity.y > 1f, 2);
        Assert.Equal(1f, lander.GetLastTriggerThrust());
    }

    [Fact]
    public void SteeringTurnsTheLanderToTheController()
    {
        Fly();
        Pad.SetAxis("Tilt Horizontal", 1f);
        EngineHost.Step(50);
        var target = Quaternion.identity;
        // Asks the controller for its target rotation, starting from identity. Fifty frames of
        // full tilt must make it lean more than 30 degrees, with the lander within 10 degrees of
        // it.
        lander.controller.CalculateTargetRotationFromController(ref target);
        Assert.True(Quaternion.Angle(target, Quaternion.identity) > 30f);
        Assert.True(Quaternion.Angle(lander.transform.rotation, target) < 10f);
        // Sideways is the horizontal part of the tilted up axis. A velocity of more than 1 along
        // it shows that the tilt moves the lander sideways.
        var sideways = Vector3.ProjectOnPlane(target * Vector3.up, Vector3.up);
        Assert.True(Vector3.Dot(lander.body.velocity, sideways) > 1f);
    }

    /// <summary>
    /// A box collider on a named layer at the given position and size, optionally a trigger.
    /// </summary>
    static GameObject Box(string name, string layer, Vector3 position, Vector3 size, bool trigger = false)
    {
        var go = new GameObject(name, typeof(BoxCollider)) { layer = LayerMask.NameToLayer(layer) };
        go.transform.position = position;
        var box = go.GetComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    [Fact]
    public void FallingIntoALandingZoneLandsOnItsPad()
    {
        Fly();
        Pad.SetAxis("Thruster", 0f);
        // A 6 by 2 by 6 trigger centred at height 1, so it spans heights 0 to 2. The falling
        // lander enters it and should settle on the zone's Pad child.
        var zone = Box("Zone", "Trigger", new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 6f), true).AddComponent<LandingZone>();
        zone.tfmLanding = Child(zone.gameObject, "Pad").transform;
        StepUntil(() => lander.landerState == Lander.LanderState.Landing, 5);
        StepUntil(() => lander.landerState == Lander.LanderState.Landed, 2);
        Assert.True(lander.body.isKinematic);
        // The landed position must equal the pad position plus half a unit up exactly.
        Assert.Equal(zone.tfmLanding.position + Vector3.up * 0.5f, lander.transform.position);
    }

    // No contact response in the stand-in physics: the test holds the flying lander at rest just above the ground.
    [Fact]
    public void ReadyScannerLandsOnSolidGround()
    {
        Fly();
        Pad.SetAxis("Thruster", 0f);
        // The ground's top face lies at height 0, because its centre is at -0.5 and its height is
        // 1.
        Box("Ground", "WorldSolid", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
        lander.body.useGravity = false;
        lander.body.velocity = Vector3.zero;
        // Gravity is off and velocity is zero, so the lander hangs 0.6 above the ground's top.
        lander.transform.position = new Vector3(0f, 0.6f, 0f);
        // Ten frames still flying show that landing is not immediate. Within the following wait it
        // must land at about height 0.5.
        EngineHost.Step(10);
        Assert.Equal(Lander.LanderState.Flying, lander.landerState);
        StepUntil(() => lander.landerState == Lander.LanderState.Landed, 3);
        Assert.True(lander.body.isKinematic);
        Assert.True(Vector3.Distance(new Vector3(0f, 0.5f, 0f), lander.transform.position) < 0.1f);
    }

    [Fact]
    public void WorldKillContactAndFallingBelowTheFloorRespawn()
    {
        Fly();
        // Respawn point at (20, 3, 0) and floor at height 0.
        lander.spawn = new GameObject("Spawn");
        lander.spawn.transform.position = new Vector3(20f, 3f, 0f);
        lander.floor = new GameObject("Floor");
        lander.floor.transform.position = Vector3.zero;
        Pad.SetAxis("Thruster", 0f);
        // A 3-unit kill box centred on the lander overlaps it at once.
        Box("Kill", "WorldKill", lander.transform.position, Vector3.one * 3f);
        EngineHost.Step(2);
        Assert.Equal(Lander.LanderState.Respawning, lander.landerState);
        StepUntil(() => lander.landerState == Lander.LanderState.Landed, 3);
        Assert.Equal(lander.spawn.transform.position, lander.transform.position);
        // A WorldKill contact respawns the lander at the spawn point, but the test expects the
        // death count to stay 0.
        Assert.Equal(0, GameStatusManager.Instance.Deaths);
        Pad.SetAxis("Thruster", 1f);
        StepUntil(() => lander.landerState == Lander.LanderState.Flying, 2);
        Pad.SetAxis("Thruster", 0f);
        // With the thruster released it falls below the floor, respawns, and this time one death
        // is counted.
        StepUntil(() => lander.landerState == Lander.LanderState.Respawning, 10);
        StepUntil(() => lander.landerState == Lander.LanderState.Landed, 3);
        Assert.Equal(1, GameStatusManager.Instance.Deaths);
    }

    [Fact]
    public void DamageTakesGameTimeOutsideTheInvincibleWindow()
    {
        Fly();
        var status = GameStatusManager.Instance;
        float roundEnds = status.RoundEnds;
        // Right after flying, the lander is still inside the invincible window, so the round end
        // is unchanged.
        lander.TakeDamageShake();
        Assert.Equal(roundEnds, status.RoundEnds);
        // Frames to wait are ceil(invincible time / frame step) + 1. For example, 1.5 s at a step
        // of 1/60 s gives 90 + 1 = 91 frames.
        EngineHost.Step(Mathf.CeilToInt(GameSettings.Instance.LanderDamageInvincibleTime / EngineHost.FrameStep) + 1);
        lander.TakeDamageShake();
        // A hit outside the window takes at least one second from the round.
        Assert.True(status.RoundEnds <= roundEnds - 1f);
        roundEnds = status.RoundEnds;
        // An immediate second hit falls in the window opened by the first.
        lander.TakeDamageShake();
        Assert.Equal(roundEnds, status.RoundEnds);
    }

    [Fact]
    public void FrenzyMakesTheLanderInvincible()
    {
        Fly();
        Pad.SetAxis("Thruster", 0f);
        // The frenzy start event is invoked directly, without any coins or bears.
        EventManager.Instance.EventLanderFrenzyStart(lander);
        Box("Kill", "WorldKill", lander.transform.position, Vector3.one * 3f);
        EngineHost.Step(2);
        Assert.Equal(Lander.LanderState.Flying, lander.landerState);
        EventManager.Instance.EventLanderFrenzyEnd(lander);
        // After the frenzy ends, a fresh kill box must send the lander to respawning.
        Box("Kill", "WorldKill", lander.transform.position, Vector3.one * 3f);
        EngineHost.Step(2);
        Assert.Equal(Lander.LanderState.Respawning, lander.landerState);
    }

    [Fact]
    public void FinalCountdownShowsOverTheLanderInTheLastElevenSeconds()
    {
        Landed();
        EngineHost.Step(2);
        Assert.False(lander.TimerText.gameObject.activeSelf);
        // 10.5 seconds, less the two frames stepped, must show as 10, with the text 4 units above
        // the lander.
        GameStatusManager.Instance.DebugSetRemainingTime(10.5f);
        EngineHost.Step(2);
        Assert.True(lander.TimerText.gameObject.activeSelf);
        Assert.Equal("10", lander.TimerText.text);
        Assert.Equal(lander.transform.position + Vector3.up * 4f, lander.TimerText.transform.position);
        GameStatusManager.Instance.DebugSetRemainingTime(4f);
        EngineHost.Step(2);
        // At 4 seconds left the countdown is no longer white.
        Assert.NotEqual(Color.white, lander.TimerText.color);
        // Leaving for the title state hides the countdown.
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        EngineHost.Step(2);
        Assert.False(lander.TimerText.gameObject.activeSelf);
    }

    /// <summary>
    /// Makes a prefab on the Collectible layer worth 10 money and lets the caller set its fields.
    /// It then returns the component of an instance placed at the position.
    /// </summary>
    static T Pickup<T>(Vector3 position, System.Action<T> setUp) where T : Pickup
    {
        var prefab = Prefab(typeof(T).Name, typeof(SphereCollider), typeof(T));
        prefab.layer = LayerMask.NameToLayer("Collectible");
        var pickup = prefab.GetComponent<T>();
        pickup.ValueMoney = 10;
        setUp(pickup);
        return Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<T>();
    }

    // The honey pot, made first, comes first among the sweep's hits.
    [Fact]
    public void PickupFilterTakesHoneyAndRefusesAHoneyPot()
    {
        Fly();
        // The pot is 3 units to the right and the honey 3 units to the left, both inside the
        // lander's reach.
        var pot = Pickup<PickupHoneyPot>(lander.transform.position + Vector3.right * 3f, p => p.honeyPot = Child(p.gameObject, "Pot"));
        var honey = Pickup<PickupHoney>(lander.transform.position + Vector3.left * 3f, p => p.HoneyTrail = Child(p.gameObject, "Trail", typeof(TrailRenderer)).GetComponent<TrailRenderer>());
        int money = GameStatusManager.Instance.money;
        EngineHost.Step(3);
        // The honey is destroyed and its 10 money added, while the pot stays uncollected.
        Assert.True(honey == null);
        Assert.Equal(money + 10, GameStatusManager.Instance.money);
        Assert.False(pot.collected);
    }

    /// <summary>
    /// Lander prefab carrying the weapon, with weapon shooting allowed.
    /// </summary>
    static GameObject Armed(GameObject weapon)
    {
        var prefab = LanderPrefab(weapon);
        prefab.GetComponent<Lander>().allowWeaponShoot = true;
        return prefab;
    }

    /// <summary>
    /// Cannon prefab with its muzzle 2 units ahead, a shot particle effect, and a shot prefab that
    /// has a trigger sphere and hit effects.
    /// </summary>
    static GameObject Cannon() => EngineHost.BuildPrefab(() =>
    {
        var cannon = new GameObject("PfbCannon", typeof(BoxCollider), typeof(LanderCannon)).GetComponent<LanderCannon>();
        cannon.tfmShot = Child(cannon.gameObject, "Muzzle").transform;
        cannon.tfmShot.localPosition = Vector3.forward * 2f;
        cannon.pfxShot = Child(cannon.gameObject, "Pfx", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        var shot = new GameObject("PfbShot", typeof(Rigidbody), typeof(SphereCollider), typeof(MeshRenderer), typeof(LanderCannonShot));
        shot.GetComponent<SphereCollider>().isTrigger = true;
        shot.GetComponent<LanderCannonShot>().hitEffects = Child(shot, "Hit", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        cannon.pfbShot = shot;
        return cannon.gameObject;
    });

    [Fact]
    public void CannonFiresWhileTheTriggerIsHeld()
    {
        Fly(Armed(Cannon()));
        // The thruster is still held from Fly, and this button fires the weapon.
        Pad.SetButton("CONTROLLER_START_INPUT", true);
        EngineHost.Step(2);
        // One shot after two frames, and five after sixty more.
        Assert.Single(Object.FindObjectsOfType<LanderCannonShot>());
        EngineHost.Step(60);
        var shots = Object.FindObjectsOfType<LanderCannonShot>();
        Assert.Equal(5, shots.Length);
        var muzzle = lander.weapon.GetComponent<LanderCannon>().tfmShot;
        // Measured against the lander's own velocity, the shot moves out of the muzzle faster than
        // 50.
        Assert.True(Vector3.Dot(shots[4].GetComponent<Rigidbody>().velocity - lander.body.velocity, muzzle.forward) > 50f);
        // With the button still held, releasing the thruster stops firing. Twenty frames let any
        // shot in progress go, then the count must hold for 50 frames.
        Pad.SetAxis("Thruster", 0f);
        EngineHost.Step(20);
        int fired = Object.FindObjectsOfType<LanderCannonShot>().Length;
        EngineHost.Step(50);
        Assert.Equal(fired, Object.FindObjectsOfType<LanderCannonShot>().Length);
    }

    /// <summary>
    /// Winch prefab: a base with two chain links, each with a chain collider, and a tip under the
    /// second link. The tip carries a joint, a slot host and a male slot of the Winch kind.
    /// </summary>
    static GameObject Winch() => EngineHost.BuildPrefab(() =>
    {
        var winch = new GameObject("PfbWinch", typeof(LanderWinch)).GetComponent<LanderWinch>();
        var go = winch.gameObject;
        winch.winchBase = Child(go, "Base").transform;
        winch.tfmWinchRetract = Child(go, "Retract").transform;
        winch.winchChain = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            winch.winchChain[i] = Child(winch.winchBase.gameObject, "Link", typeof(Rigidbody)).transform;
            Child(winch.winchChain[i].gameObject, "Chain", typeof(BoxCollider));
        }
        var tip = Child(winch.winchChain[1].gameObject, "Tip", typeof(Rigidbody), typeof(ConfigurableJoint), typeof(ConnectionSlotHost));
        winch.winchTip = tip.transform;
        winch.tfmWinchSlot = Child(tip, "Slot", typeof(ConnectionSlotMale)).transform;
        // The host's male slot and the winch's male slot are the same component.
        tip.GetComponent<ConnectionSlotHost>().hostMale = winch.winchSlotMale = winch.tfmWinchSlot.GetComponent<ConnectionSlotMale>();
        winch.winchSlotMale.slotConnectType = ConnectionSlotFemale.SlotConnectFilter.Winch;
        winch.dropTarget = Child(go, "Drop");
        winch.pickupTarget = Child(go, "PickupTarget");
        winch.chainLineRenderer = Child(go, "Line", typeof(LineRenderer)).GetComponent<LineRenderer>();
        // The chain line is drawn with four points.
        winch.chainLineRenderer.positionCount = 4;
        winch.snapLineRenderer = Child(go, "Snap", typeof(LineRenderer)).GetComponent<LineRenderer>();
        return go;
    });

    // A piece with a female slot the winch takes and a male slot of the cargo kind.
    static GameObject Cargo(Vector3 position, params System.Type[] kind) => Object.Instantiate(EngineHost.BuildPrefab(() =>
    {
        // Any types passed in kind are added as components, such as RocketPiece; with none, the
        // piece is plain cargo.
        var go = new GameObject("Piece", typeof(Rigidbody), typeof(BoxCollider), typeof(ConfigurableJoint), typeof(ConnectionSlotHost));
        var female = Child(go, "Female", typeof(SphereCollider), typeof(ConnectionSlotFemale));
        // A trigger on the WinchSlot layer whose filter admits the winch.
        female.layer = LayerMask.NameToLayer("WinchSlot");
        female.GetComponent<SphereCollider>().isTrigger = true;
        female.GetComponent<ConnectionSlotFemale>().slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Winch;
        var male = Child(go, "Male", typeof(ConnectionSlotMale)).GetComponent<ConnectionSlotMale>();
        male.slotConnectType = ConnectionSlotFemale.SlotConnectFilter.Cargo;
        go.GetComponent<ConnectionSlotHost>().hostMale = male;
        foreach (var t in kind) go.AddComponent(t);
        return go;
    }), position, Quaternion.identity);

    /// <summary>
    /// One frame down, then up, so each call is a single press; the second press drops what is
    /// held.
    /// </summary>
    void PressWinch()
    {
        Pad.SetButton("CONTROLLER_START_INPUT", true);
        EngineHost.Step(1);
        Pad.SetButton("CONTROLLER_START_INPUT", false);
    }

    [Fact]
    public void WinchPicksUpAndDropsARocketPiece()
    {
        Fly(Armed(Winch()));
        Pad.SetAxis("Thruster", 0f);
        // Waits until the lander is falling and more than one second of game time has passed, then
        // places the cargo 4 units below.
        StepUntil(() => lander.body.velocity.y < 0f && Time.time > 1f, 3);
        var piece = Cargo(lander.transform.position + Vector3.down * 4f, typeof(RocketPiece));
        var winch = (LanderWinch)lander.weapon;
        PressWinch();
        StepUntil(() => winch.heldObject == piece, 1);
        EngineHost.Step(30);
        // Thirty frames after pickup, the carried piece is still physically simulated.
        Assert.False(piece.GetComponent<Rigidbody>().isKinematic);
        PressWinch();
        // The drop takes effect within the press, and the piece's slot collider is enabled again.
        Assert.Null(winch.heldObject);
        Assert.True(piece.GetComponentInChildren<SphereCollider>().enabled);
        EngineHost.Step(30);
        // Thirty frames later, both chain links are parented back under the winch base.
        Assert.All(winch.winchChain, l => Assert.Same(winch.winchBase, l.parent));
    }

    // Its down force goes on without error while the winch holds cargo that is no rocket piece.
    [Fact]
    public void WinchHoldsCargoThatIsNoRocketPiece()
    {
        Fly(Armed(Winch()));
        Pad.SetAxis("Thruster", 0f);
        StepUntil(() => lander.body.velocity.y < 0f && Time.time > 1f, 3);
        var cargo = Cargo(lander.transform.position + Vector3.down * 4f);
        PressWinch();
        StepUntil(() => ((LanderWinch)lander.weapon).heldObject == cargo, 1);
        EngineHost.Step(10);
    }
}
