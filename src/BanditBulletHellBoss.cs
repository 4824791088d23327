/*
 * Drives a boss fight: an intro sequence, then an endless loop that picks attack patterns, which
 * spawn mines, drills, missiles and honey pickups at the gun point and fling them at the lander or
 * the player. OnEnable caches child transforms, materials and animators, then starts DoAI and
 * DoIdleHandles. After the intro, DoAI starts DoKeepDistanceFromLander, which moves the boss to a
 * new spot whenever DoAI raises TriggerFieldChange. Patterns share the difficulty fields
 * SpeedupForce, ShortenTimers and CountMultiplier, which IncreaseDifficulty raises. Patterns
 * borrow the gun hand through DoTryMoveGunTo and hand it back with DoReturnGunHolder, and thrown
 * pieces go through DoForceMine and DoScaleOutDestroyAfter for launch and cleanup.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Useful;

public class BanditBulletHellBoss : MonoBehaviour
{
    /// <summary>
    /// GetFreeGunPoint returns GunPoints[0], and the gunshot effect attaches to GunPoints[0] as
    /// well, so every projectile spawns from the first entry.
    /// </summary>
    public Transform[] GunPoints;
    /// <summary>
    /// Multiplies throw velocities and the drift speed of spinning mines. It starts at 1,
    /// IncreaseDifficulty lifts it to 2 on its first call, and it stays at 2 after that.
    /// </summary>
    float SpeedupForce = 1f;
    /// <summary>
    /// Scales most pattern waits, the gun-move times and the pause between waves.
    /// IncreaseDifficulty multiplies it by 0.425 while it is above 0.075, giving 1, 0.425, 0.1806,
    /// 0.0768, 0.0326 and then no further change. It also sets the odds of the blocking branch in
    /// DoAI.
    /// </summary>
    float ShortenTimers = 1f;
    /// <summary>
    /// Scales how many mines, rows, columns and rings a pattern builds. It goes 1, 1.5, 2, 2.5, 3
    /// across IncreaseDifficulty calls. Loop bounds compare an int index against this fractional
    /// product, so 5 * 1.5 = 7.5 runs indices 0 through 7, which is eight slots.
    /// </summary>
    float CountMultiplier = 1f;
    float OriginalDistance = 80f;
    /// <summary>
    /// MaintainDistance is how far from the player's head DoKeepDistanceFromLander places the boss.
    /// Patterns raise it by 25 to 40 while they run and then reset it to OriginalDistance. A new
    /// value only takes effect at the next move, because the distance is read once per move.
    /// </summary>
    float MaintainDistance = 80f;

    /// <summary>
    /// Kept so OnDisable can stop DoAI; the other coroutines started by this class are not tracked.
    /// </summary>
    Coroutine AiRoutine;
    Renderer TVScreen;
    Transform MagnetHand, GunHand, Bandit, TorsoScreen;
    /// <summary>
    /// DoTryMoveGunTo holds GunHandBusy while it tweens the gun hand. While a flag is set,
    /// DoIdleHandles stops pulling that hand toward its idle orbit. A second DoTryMoveGunTo caller
    /// just waits out its own time instead of moving the hand.
    /// </summary>
    bool GunHandBusy, MagnetHandBusy;
    Transform GunHolder;
    Material MagnetEffectMaterial;

    Animator GunAnimator, RaccoonAnimator;

    Material ScreenMaterial;
    Texture CameraTextureForScreen;
    TMPro.TMP_Text TextCoins, TextAnger;
    Material MaterialHoneyIcon;
    Material RacconPilotMaterial;
    Transform JointGlasses;
    public Texture ScreenTextureAngry;
    /// <summary>
    /// Extra vertical offset that LateUpdate adds to the glasses joint. DoAI sets it to 10 and then
    /// decays it toward 0 during the intro.
    /// </summary>
    float GlassesOffset;
    /// <summary>
    /// DoAI sets this to ask DoKeepDistanceFromLander for a new position, and that coroutine clears
    /// it once read.
    /// </summary>
    bool TriggerFieldChange;

    /// <summary>
    /// Looks up every reference by hierarchy path. If any of these children is renamed or moved,
    /// Find returns null and the GetComponent or Find call chained on it throws. Reading
    /// Renderer.material gives each renderer its own material instance, so the shader changes made
    /// later affect only this boss.
    /// </summary>
    void OnEnable()
    {
        // Combat references
        var screen = transform.Find("ScoreBillboard/ScoreBillboardMobile/TVScreen");

        var renderScreen = screen.GetComponent<Renderer>();
        ScreenMaterial = renderScreen.material;
        CameraTextureForScreen = ScreenMaterial.GetTexture("_MainTex");

        MagnetHand = transform.Find("Left/LeftHand");
        GunHand = transform.Find("Right/RightHand");

        TVScreen = transform.Find("ScoreBillboard/ScoreBillboardMobile/TVScreen").GetComponent<Renderer>();
        Bandit = transform.Find("BanditCockpit");

        TextCoins = transform.Find("ScoreBillboard/ScoreBillboardMobile/TextCoins").GetComponent<TMPro.TMP_Text>();
        TextAnger = transform.Find("ScoreBillboard/ScoreBillboardMobile/TextAnger").GetComponent<TMPro.TMP_Text>();

        var renderMat = transform.Find("ScoreBillboard/ScoreBillboardMobile/IconMoneyMesh").GetComponent<Renderer>();
        MaterialHoneyIcon = renderMat.material;

        var banditRoot = transform.Find("BanditCockpit/Visuals/RaccoonMinePlatform/RaccoonMaster");

        var renderRaccoon = banditRoot.Find("RaccoonMaster:RaccoonMesh").GetComponent<Renderer>();
        RaccoonAnimator = banditRoot.GetComponent<Animator>();
        RacconPilotMaterial = renderRaccoon.material;

        JointGlasses = banditRoot.Find("RaccoonMaster:JointHips/RaccoonMaster:JointBack/" +
            "RaccoonMaster:JointNeck/RaccoonMaster:JointHeadPhysics/RaccoonMaster:JointHead/RaccoonMaster:JointGlasses");

        TorsoScreen = transform.Find("ScoreBillboard/ScoreBillboardMobile");
        // Bobs the billboard forever: 1 unit down over 2 s, then back up (-1 loops, yoyo).
        TorsoScreen.DOLocalMoveY(-1f, 2f).SetEase(Ease.InOutQuad)
            .SetLoops(-1, LoopType.Yoyo);

        // These coroutines start before GunHolder, MagnetEffectMaterial and GunAnimator are
        // assigned. This works because DoIdleHandles yields before its first loop body, and DoAI
        // reaches its 1.6 s wait before it touches any of those fields. Moving a use of them ahead
        // of those first yields would hit null.
        AiRoutine = StartCoroutine(DoAI());
        StartCoroutine(DoIdleHandles());

        GunHolder = GunHand.Find("GunHolder");

        var render = MagnetHand.Find("PfbBanditMagnet/Magnet/MagnetEffect/Mesh1_Model").GetComponent<Renderer>();
        MagnetEffectMaterial = render.material;
        MagnetEffectMaterial.SetFloat("_On", 0f);

        GunAnimator = GunHolder.Find("BossHand").GetComponent<Animator>();

        // Subscribed here and removed in OnDisable, so the handler only runs while this component
        // is enabled.
        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;
        // Registers this boss in the same TypedObjectTracking registry the patterns use to read
        // Lander instances; OnDisable removes it.
        TypedObjectTracking<BanditBulletHellBoss>.OnEnable(this);
    }

    private void OnDisable()
    {
        // AiRoutine is null only if OnEnable never reached StartCoroutine.
        if (AiRoutine != null)
            StopCoroutine(AiRoutine);
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
        TypedObjectTracking<BanditBulletHellBoss>.OnDisable(this);
    }

    /// <summary>
    /// Any game state change, whatever the old and new states are, destroys the whole boss object.
    /// </summary>
    void OnGameStateChanged(GameState oldState, GameState newState)
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Always returns the first gun point, so GunPoints must hold at least one entry or every spawn
    /// throws.
    /// </summary>
    public Transform GetFreeGunPoint()
    {
        return GunPoints[0];
    }

    /// <summary>
    /// Runs every frame for the object's whole life. It pulls each free hand toward a slowly
    /// orbiting idle spot beside the boss, and points the magnet hand along the line from elbow to
    /// wrist.
    /// </summary>
    IEnumerator DoIdleHandles()
    {
        var GunElbow = transform.Find("Right/RightElbow");
        var GunWrist = transform.Find("Right/RightWrist");
        var MagnetWrist = transform.Find("Left/LeftWrist");
        var MagnetElbow = transform.Find("Left/LeftElbow");

        while (true)
        {
            yield return null;

            // OSCILLATE BETWEEN STARTING POS
            // Gun

            if (!GunHandBusy)
            {
                // Idle anchor: 15 units to the boss's right, 8 ahead and 1 below, using the boss's
                // own axes for right and forward and world down for the drop.
                var idleGunPos = transform.position 
                    + Vector3.down * 1f + transform.right * 15f + transform.forward * 8f;

                // Adds an orbit of radius 3 in the boss's local XY plane, with an angle argument
                // that grows by 360 * 0.15 = 54 per second. The magnet hand below passes the
                // negated angle.
                idleGunPos += (transform.rotation * VectorExtension.UnitCircleXY(Time.time * 360f * 0.15f)) * 3f;

                // Lerping by deltaTime * 2 closes a fixed share of the gap each frame, about 3.3%
                // at 60 fps. The hand therefore eases back after a tweened move instead of
                // snapping.
                GunHand.position = Vector3.Lerp(GunHand.position, idleGunPos, Time.deltaTime * 2f);
            }

            // Magnet
            if (!MagnetHandBusy)
            {
                var idleMagnetPos = transform.position 
                    + Vector3.down * 1f - transform.right * 15f + transform.forward * 8f;

                idleMagnetPos += (transform.rotation * VectorExtension.UnitCircleXY(-Time.time * 360f * 0.15f)) * 3f;

                MagnetHand.position = Vector3.Lerp(MagnetHand.position, idleMagnetPos, Time.deltaTime * 2f);
            }

            //// LOOK AT TARGET

            // Magnet

            var dirFromMagnetWrist = (MagnetWrist.position - MagnetElbow.position).normalized;
            // This rotation is written every frame, whether or not MagnetHandBusy is set, because
            // it sits outside both busy checks.
            var lookMagnetRot = Quaternion.LookRotation(dirFromMagnetWrist, Vector3.up);
            MagnetHand.rotation = lookMagnetRot;
        }
    }

    /// <summary>
    /// Runs after animation has posed the rig, so the offset adds on top of the animated joint
    /// position; once GlassesOffset is near zero there is no visible change.
    /// </summary>
    private void LateUpdate()
    {
        JointGlasses.localPosition += Vector3.up * GlassesOffset;
    }

    /// <summary>
    /// Plays the intro, then loops forever choosing patterns. The intro hides the text and darkens
    /// the pilot, then shrinks both arms to nothing and turns the screen on with static. Next it
    /// drops the glasses into place and fades the pilot back in, then laughs and regrows the arms
    /// one child at a time.
    /// </summary>
    IEnumerator DoAI()
    {
        GlassesOffset = 10f;

        var originalAngerColor = TextAnger.color;
        // Alpha 0 hides the anger text until DoAngryAnim fades it in.
        originalAngerColor.a = 0f;
        TextAnger.color = originalAngerColor;
        AudioManager.PlayEvent("boss_start_screen_turn_on", this.transform.position);
        // _StaticLerp 1 is full static; it is tweened down to 0.05 after the 1.6 s wait.
        ScreenMaterial.SetFloat("_StaticLerp", 1f);
        var originalScale = TVScreen.transform.localScale;
        // Collapsing Y to 0 and tweening it back with OutBack makes the screen pop open with a
        // small overshoot.
        TVScreen.transform.localScale = new Vector3(originalScale.x, 0f, originalScale.z);
        TVScreen.transform.DOScaleY(originalScale.y, .4f).SetEase(Ease.OutBack);

        var glassesOriginalPos = JointGlasses.localPosition;

        var raccoonStartColor = RacconPilotMaterial.GetColor("_Color");
        var raccoonStartEmission = RacconPilotMaterial.GetColor("_EmissionColor");
        // The start colours must be captured above before these writes, because the later tweens
        // fade back to those captured values.
        RacconPilotMaterial.SetColor("_Color", Color.black);
        RacconPilotMaterial.SetColor("_EmissionColor", Color.black);

        var startingColor = TextCoins.color;
        startingColor.a = 0f;
        TextCoins.color = startingColor;
        MaterialHoneyIcon.SetFloat("_Alpha", 0f);

        // Shortens the later intro timings by 15%: 0.25 s becomes 0.2125 s, and 0.6 s becomes 0.51
        // s.
        float startSpeedup = .85f;

        var right = transform.Find("Right");
        int rightCount = right.childCount;
        // Every child of Right and Left starts at zero scale; the loops near the end of the intro
        // grow them back one by one.
        for (int i = 0; i < rightCount; i++)
        {
            var child = right.GetChild(i);
            child.localScale = Vector3.zero;
        }

        var left = transform.Find("Left");
        int leftCount = left.childCount;
        for (int i = 0; i < leftCount; i++)
        {
            var child = left.GetChild(i);
            child.localScale = Vector3.zero;
        }

        yield return new WaitForSeconds(1.6f);

        TorsoScreen.DOLocalRotate(Vector3.right * -15f, .15f).SetEase(Ease.InOutCubic)
            .SetLoops(2, LoopType.Yoyo);

        yield return new WaitForSeconds(0.15f);

        yield return ScreenMaterial.DOFloat(0.05f, "_StaticLerp", .2f).SetEase(Ease.InOutSine).WaitForCompletion();

        float until = Time.time + .5f;

        // Decays GlassesOffset for 0.5 s with a lerp that depends on frame rate. At 60 fps,
        // deltaTime * 20 is about 1/3, so 10 becomes about 6.7, then 4.4, then 3.0, and drops
        // below 0.001 after roughly 23 frames.
        while (Time.time < until)
        {
            yield return null;
            GlassesOffset = Mathf.Lerp(GlassesOffset, 0f, Time.deltaTime * 20f);
        }

        yield return new WaitForSeconds(.25f * startSpeedup);

        RacconPilotMaterial.DOColor(raccoonStartColor, "_Color", .6f * startSpeedup);
        RacconPilotMaterial.DOColor(raccoonStartEmission, "_EmissionColor", .6f * startSpeedup);
        yield return new WaitForSeconds(.75f * startSpeedup);

        var glassesEffect = ParticleManager.PlayEffectAttachTransform("SunglassesShine", JointGlasses);
        glassesEffect.transform.localPosition = new Vector3(-.3f, .05f, .05f);

        yield return new WaitForSeconds(1.3f);

        AudioManager.PlayEvent("boss_emote_evil_laugh", this.transform.position);

        TorsoScreen.DOLocalRotate(Vector3.right * -15f, .5f).SetEase(Ease.InOutCubic)
            .SetLoops(2, LoopType.Yoyo);

        RaccoonAnimator.SetBool("Laughing", true);

        // The repositioning loop starts only now, after the intro, so the boss holds still until
        // the laugh; it then runs for the object's lifetime.
        StartCoroutine(DoKeepDistanceFromLander());

        for (int i = 0; i < rightCount; i++)
        {
            var child = right.GetChild(i);
            // Each right-arm child grows over 0.17 s, with start delays 0.17 s apart beginning at
            // 0.5 s. Child 0 starts at 0.5 s, child 1 at 0.67 s and child 2 at 0.84 s.
            var deltaTween = child.DOScale(1f, .2f * startSpeedup)
                .SetEase(Ease.Linear)
                .SetDelay(i * .2f * startSpeedup + .5f)
                .OnStart(() =>
                {
                    AudioManager.PlayEvent("boss_start_arm_spawn", this.transform.position);
                });

            // Only the final child of each arm gets the ShinyBurst callback, which plays at that
            // child's position when its scale-up starts.
            if (i == rightCount - 1)
            {
                deltaTween.OnStart(() =>
                {
                    ParticleManager.PlayEffect("ShinyBurst", child.transform.position);
                });
            }
        }

        // The left arm uses the same stagger but begins at 2 s, so it grows after the right arm
        // has started.
        for (int i = 0; i < leftCount; i++)
        {
            var child = left.GetChild(i);
            var deltaTween = child.DOScale(1f, .2f * startSpeedup)
                .SetEase(Ease.Linear)
                .SetDelay(i * .2f * startSpeedup + 2f)
                .OnStart(() =>
                {
                    AudioManager.PlayEvent("boss_start_arm_spawn_2", this.transform.position);
                });

            if (i == leftCount - 1)
            {
                deltaTween.OnStart(() =>
                {
                    ParticleManager.PlayEffect("ShinyBurst", child.transform.position);
                });
            }
        }

        // Waits 2.3 * 0.85 = 1.955 s before building the pattern lists and stopping the laugh.
        yield return new WaitForSeconds(2.3f * startSpeedup);

        // PATTERN DEFINITIONS ---

        var patterns00 = new List<System.Func<IEnumerator>>();
        var patterns20 = new List<System.Func<IEnumerator>>();
        var patterns40 = new List<System.Func<IEnumerator>>();
        var patterns80 = new List<System.Func<IEnumerator>>();
        var patterns100 = new List<System.Func<IEnumerator>>();

        patterns00.Add(() => DoThrowMinesPatternA());
        patterns00.Add(() => DoThrowMinesPatternB());

        // Higher tiers keep the earlier patterns through entries that pick a random pattern from a
        // lower list when called. In patterns20, one of the five entries defers to patterns00, so
        // each patterns00 pattern has a 1 in 10 chance there.
        patterns20.Add(() => patterns00[Random.Range(0, patterns00.Count)]());
        patterns20.Add(() => DoShootPatternHorizontalFromSide(true));
        patterns20.Add(() => DoShootPatternHorizontalFromSide(false));
        patterns20.Add(() => DoThrowSpinningMines());
        patterns20.Add(() => DoShootGridMines());

        patterns40.Add(() => patterns00[Random.Range(0, patterns00.Count)]());
        patterns40.Add(() => patterns20[Random.Range(0, patterns20.Count)]());
        // Random.Range(0f, 1f) > .5f picks the vertical or the sideways sine axis with roughly
        // even odds.
        patterns40.Add(() => DoShootMissilesPatternSineWaveA(Random.Range(0f,1f) > .5f, true));
        patterns40.Add(() => DoHomingSquareMines());

        patterns80.Add(() => patterns00[Random.Range(0, patterns00.Count)]());
        patterns80.Add(() => patterns20[Random.Range(0, patterns20.Count)]());
        patterns80.Add(() => patterns40[Random.Range(0, patterns40.Count)]());
        patterns80.Add(() => DoThrowMinesPatternCircle());
        patterns80.Add(() => DoHoseSprayMines());
        patterns80.Add(() => DoLaserSquareMines());

        patterns100.Add(() => patterns00[Random.Range(0, patterns00.Count)]());
        patterns100.Add(() => patterns20[Random.Range(0, patterns20.Count)]());
        patterns100.Add(() => patterns40[Random.Range(0, patterns40.Count)]());
        patterns100.Add(() => patterns80[Random.Range(0, patterns80.Count)]());
        patterns100.Add(() => DoMultipleCircleMines());
        patterns100.Add(() => DoShootMissilesPatthernSinWaveAMulti());
        patterns100.Add(() => DoThrowGiantBomb());

        RaccoonAnimator.SetBool("Laughing", false);

        // Waves start on patterns00, and the list is swapped for the next tier after each anger
        // threshold fires.
        var usingPatterns = patterns00;
        bool triggered20 = false, triggered40 = false, triggered80 = false, triggered100 = false;

        // waveCount rises on every loop pass, blocking or not. sinceLastSkip counts passes since
        // the else branch last ran. lastTriggerWaveCount is the wave on which the last anger
        // animation played.
        int waveCount = 0, sinceLastSkip = 0, lastTriggerWaveCount = 0;
        // The snapshot for wave 0 marks the start of the fight.
        AddAnalyticsSnapshot(0);
        while (true)
        {
            // The pause between waves shrinks with ShortenTimers: 1 s at start, and 0.425 s after
            // one difficulty increase.
            yield return new WaitForSeconds(1f * ShortenTimers);

            waveCount++;
            sinceLastSkip++;

            // Every third wave has about a 30% chance to raise difficulty, so difficulty can only
            // rise on waves 3, 6, 9 and so on.
            if (waveCount % 3 == 0 && Random.Range(0f, 1f) > .7f)
            {
                IncreaseDifficulty();
            }
            
            // The random roll takes the blocking branch about 50% of the time when ShortenTimers
            // is 1, and about 79% when it is 0.425. sinceLastSkip is reset only in the else branch
            // below.
            if(Random.Range(0f, 1f) > ShortenTimers * 0.5f || sinceLastSkip > 3)
            {
                // Waits for the whole pattern before the threshold checks, so an anger animation
                // never overlaps an awaited pattern; patterns started by the else branch may still
                // be running.
                yield return StartCoroutine(usingPatterns[Random.Range(0, usingPatterns.Count)]());

                // The else-if chain lets at most one threshold fire per awaited pattern, in the
                // order 20, 40, 80, 100. waveCount also counts skipped passes, so each threshold
                // fires on the first awaited pattern after waveCount passes 3, 6, 9 or 12.
                if (waveCount > 3 && !triggered20)
                {
                    AddAnalyticsSnapshot(waveCount);
                    lastTriggerWaveCount = waveCount;
                    yield return new WaitForSeconds(1f);
                    triggered20 = true;
                    yield return StartCoroutine(DoAngryAnim(20));
                    // The list is swapped only after the anger animation finishes, so the very
                    // next wave already draws from the harder set.
                    usingPatterns = patterns20;
                    yield return new WaitForSeconds(1f);
                }
                else if (waveCount > 6 && !triggered40)
                {
                    AddAnalyticsSnapshot(waveCount);
                    lastTriggerWaveCount = waveCount;
                    yield return new WaitForSeconds(2f);
                    triggered40 = true;
                    yield return StartCoroutine(DoAngryAnim(40));
                    usingPatterns = patterns40;
                    yield return new WaitForSeconds(1f);
                }
                else if (waveCount > 9 && !triggered80)
                {
                    AddAnalyticsSnapshot(waveCount);
                    lastTriggerWaveCount = waveCount;
                    yield return new WaitForSeconds(3f);
                    triggered80 = true;
                    yield return StartCoroutine(DoAngryAnim(80));
                    usingPatterns = patterns80;
                    yield return new WaitForSeconds(1f);
                }
                else if (waveCount > 12 && !triggered100)
                {
                    AddAnalyticsSnapshot(waveCount);
                    lastTriggerWaveCount = waveCount;
                    yield return new WaitForSeconds(4f);
                    triggered100 = true;
                    yield return StartCoroutine(DoAngryAnim(100));
                    usingPatterns = patterns100;
                    yield return new WaitForSeconds(1f);
                }
                else if(waveCount > lastTriggerWaveCount + 6)
                {
                    AddAnalyticsSnapshot(waveCount);
                    lastTriggerWaveCount = waveCount;
                    yield return new WaitForSeconds(4f);
                    // already angry, do anim again
                    yield return StartCoroutine(DoAngryAnim(100));
                    yield return new WaitForSeconds(1f);
                }

                // Each awaited pattern has about a 10% chance to trigger a move.
                // DoKeepDistanceFromLander picks up TriggerFieldChange, and the 4 s wait covers
                // its 2 s move.
                if (Random.Range(0f, 1f) > .9f)
                {
                    yield return new WaitForSeconds(2f);
                    TriggerFieldChange = true;
                    yield return new WaitForSeconds(4f);
                }
            }
            else
            {
                // Starts a pattern without waiting for it and then waits only 2 s, so this pattern
                // can overlap the next one. Overlapping patterns share the gun hand through
                // GunHandBusy, and both write MaintainDistance.
                sinceLastSkip = 0;
                StartCoroutine(usingPatterns[Random.Range(0, usingPatterns.Count)]());
                yield return new WaitForSeconds(2f);
            }
        }
    }
    /// <summary>
    /// Records the wave number with the delivery set to None. When no analytics session exists, the
    /// null-conditional drops the snapshot.
    /// </summary>
    private void AddAnalyticsSnapshot(int waveCount)
    {
        var snapshot = new Snapshot();
        snapshot.Setup();
        snapshot.BulletHellWaveNumber = waveCount;
        snapshot.CurrentDelivery = DeliveryType.None;  // no delivery here
        AnalyticsManager.CurrentSession?.Snapshots.Add(snapshot);
    }

    /// <summary>
    /// Takes 6 s in total: 4 s with anger and money shown and screen static at 0.55, then 0.25 s
    /// fades, then a 2 s hold. DoShakeFist runs alongside it for about 2 s.
    /// </summary>
    IEnumerator DoAngryAnim(int angerPercent)
    {
        AudioManager.PlayEvent("boss_angry", this.transform.position);

        TextAnger.text = $"ANGER: {angerPercent.ToString()}%";
        // The 0000 format pads to at least four digits, so a money value of 37 shows as 0037.
        TextCoins.SetText($"{GameStatusManager.Instance.money:0000}");

        GunAnimator.SetBool("Clench", true);

        StartCoroutine(DoShakeFist());

        // Static rises to 0.55 while the text shows, and the tween below returns it to 0 rather
        // than to the 0.05 the intro left.
        ScreenMaterial.DOFloat(0.55f, "_StaticLerp", .35f);

        var angerColor = TextAnger.color;
        angerColor.a = 1f;
        TextAnger.DOColor(angerColor, .25f);

        var startingColor = TextCoins.color;
        startingColor.a = 1f;
        TextCoins.DOColor(startingColor, .25f);

        MaterialHoneyIcon.DOFloat(1f, "_Alpha", .25f);

        yield return new WaitForSeconds(4f);

        ScreenMaterial.DOFloat(0f, "_StaticLerp", .35f);

        var endColor = startingColor;
        endColor.a = 0f;
        TextCoins.DOColor(endColor, .25f);

        angerColor.a = 0f;
        TextAnger.DOColor(angerColor, .25f);

        MaterialHoneyIcon.DOFloat(0f, "_Alpha", .25f);

        GunAnimator.SetBool("Clench", false);

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Turns the gun hand to a fixed local rotation, then gives its rigidbody seven impulses 0.25 s
    /// apart. Each impulse pushes 80 toward the lander plus 100 up or down in turn, and the loop
    /// re-slerps the rotation each frame so the kicks do not twist the hand away. It needs at least
    /// one tracked Lander.
    /// </summary>
    IEnumerator DoShakeFist()
    {
        yield return GunHand.DOLocalRotateQuaternion(Quaternion.Euler(0f, 270f, 270f), .2f).WaitForCompletion();

        RaccoonAnimator.SetBool("Frustrated", true);

        var lander = TypedObjectTracking<Lander>.Instances[0];
        var landerPos = lander.transform.position;

        var toLander = (landerPos - transform.position).normalized;
        var shakeForce = toLander * 80f;

        for (int i = 0; i < 7; i++)
        {
            // Even i pushes up and odd i pushes down, so the seven kicks are four up and three
            // down.
            int force = i % 2 ==0 ? 1 : -1;
            // An impulse does not move a kinematic body. DoTryMoveGunTo sets the hand kinematic
            // and DoReturnGunHolder clears it, so the shake only moves the hand while it is not
            // kinematic.
            GunHand.GetComponent<Rigidbody>().AddForce(shakeForce + Vector3.up * 100f * force, ForceMode.Impulse);

            float until = Time.time + .25f;
            while(Time.time < until)
            {
                yield return null;
                var targetRot = Quaternion.Euler(0f, 270f, 270f);
                GunHand.localRotation = Quaternion.Slerp(GunHand.localRotation, targetRot, Time.deltaTime * 10f);
            }
        }

        RaccoonAnimator.SetBool("Frustrated", false);
    }

    /// <summary>
    /// Each call raises all three difficulty fields toward a cap. SpeedupForce goes from 1 to 2 on
    /// the first call and stays there. ShortenTimers is multiplied by 0.425 while above 0.075, and
    /// CountMultiplier gains 0.5 while below 3. Both of the last two stop changing after four
    /// calls, at about 0.0326 and at 3.
    /// </summary>
    void IncreaseDifficulty()
    {
        float multiplier = 2f;

        if (SpeedupForce < 2f)
        {
            SpeedupForce += 0.5f * multiplier;
        }

        if (ShortenTimers > 0.15f / multiplier)
        {
            ShortenTimers *= 0.85f / multiplier;
        }

        if(CountMultiplier < 3)
        {
            CountMultiplier += 0.25f * multiplier;
        }
    }

    /// <summary>
    /// Moves the gun hand toward targetPosition, but never more than 5 units from the right elbow,
    /// aims it at the real target, then fires the Shoot animation. If another caller already holds
    /// the hand, it just waits the same time and shoots nothing, so the caller's pacing is
    /// unchanged.
    /// </summary>
    IEnumerator DoTryMoveGunTo(Vector3 targetPosition, float time, int count)
    {
        if (GunHandBusy)
        {
            yield return new WaitForSeconds(time);
            yield break;
        }

        GunAnimator.SetBool("Aim", true);

        GunHandBusy = true;

        var gunShoulder = transform.Find("Right/RightElbow");
        var toTargetPos = targetPosition - gunShoulder.position;
        // Clamp example: a target 12 units from the elbow puts the hand 5 units along that
        // direction, while a target 3 units away is reached exactly.
        var newTargetPos = gunShoulder.position + ((toTargetPos).normalized * Mathf.Min(toTargetPos.magnitude, 5f));

        // Direction from the clamped spot toward the real target, so the gun points at where the
        // piece will go.
        var dirOldNew = targetPosition - newTargetPos;
        var targetRot = Quaternion.LookRotation(dirOldNew.normalized, Vector3.up);
        // Fixed-update tweens keep the kinematic hand moving in step with the physics steps.
        GunHand.DORotateQuaternion(targetRot, time).SetUpdate(UpdateType.Fixed);

        var gunRb = GunHand.GetComponent<Rigidbody>();
        // Kinematic so the tween has full control of the hand. It stays kinematic after this
        // method ends, until DoReturnGunHolder clears it.
        gunRb.isKinematic = true;
        yield return GunHand.DOMove(newTargetPos, time).SetUpdate(UpdateType.Fixed).WaitForCompletion();

        // count selects the trigger name; callers here pass 1 or 3, giving Shoot1 or Shoot3.
        GunAnimator.SetTrigger("Shoot" + count);
        var gunshot = ParticleManager.PlayEffectAttachTransform("GunShot", GunPoints[0].transform);
        // The busy flag is released right after the shot, before any DoReturnGunHolder call, so
        // the idle loop and other callers can take the hand at once.
        GunHandBusy = false;
    }

    /// <summary>
    /// Hands the gun back to physics and the idle loop: clears kinematic, turns off aiming, and
    /// tweens GunHolder back to its local origin over 0.25 s.
    /// </summary>
    IEnumerator DoReturnGunHolder()
    {
        var gunRb = GunHand.GetComponent<Rigidbody>();
        gunRb.isKinematic = false;

        GunAnimator.SetBool("Aim", false);

        yield return GunHolder.DOLocalMove(new Vector3(0f, 0f, 0f), .25f);
    }

    IEnumerator DoPullMagnetsBack()
    {
        yield break;
    }

    /// <summary>
    /// Places the boss around Player.Instance.head, not around a Lander. The three bearings are
    /// fixed once from the boss's starting position. Each move then picks forward (about 25%), the
    /// right-leaning bearing (50%) or the left-leaning bearing (25%), tweens there over 2 s, and
    /// waits for TriggerFieldChange.
    /// </summary>
    IEnumerator DoKeepDistanceFromLander()
    {
        yield return null;
        var body = GetComponent<Rigidbody>();
        var player = Player.Instance.head.transform;

        // Flattening to XZ keeps every target at the head's height, MaintainDistance away
        // horizontally.
        var forwardPlayer = ((body.transform.position - player.position)
            .FlattenXZ()).SafeNormalize();

        var rightPlayer = ((Vector3.Cross(forwardPlayer, Vector3.up)).FlattenXZ()).SafeNormalize();
        var leftPlayer = -rightPlayer;

        // Blending 25% of the way from forward toward the side gives bearings about 18 degrees
        // either side of forward, and they are then renormalised.
        rightPlayer = Vector3.Lerp(forwardPlayer, rightPlayer, .25f).SafeNormalize();
        leftPlayer = Vector3.Lerp(forwardPlayer, leftPlayer, .25f).SafeNormalize();
            
        while (true)
        {
            var toPlayer = forwardPlayer;

            // The first 50% roll picks right; otherwise a second 50% roll picks left, so left and
            // forward each come out about 25% of the time.
            if(RandomExtension.Roll(.5f))
            {
                toPlayer = rightPlayer;
            }
            else if(RandomExtension.Roll(.5f))
            {
                toPlayer = leftPlayer;
            }

            var targetPos = player.position + toPlayer * MaintainDistance;
            // Faces back toward the player.
            var targetRot = Quaternion.LookRotation(-toPlayer, Vector3.up);

            float travelTime = 2f;
            // Kills the tweens running on this transform so a new move does not fight the previous
            // one.
            transform.DOKill();
            transform.DOMove(targetPos, travelTime).SetEase(Ease.InOutQuad);
            transform.DORotateQuaternion(targetRot, travelTime).SetEase(Ease.InOutCubic);

            // Holds the chosen spot until DoAI raises TriggerFieldChange; changes to
            // MaintainDistance in the meantime do not move the boss.
            while (!TriggerFieldChange)
            {
                yield return null;
            }

            TriggerFieldChange = false;
            // Kills the current move even if it has not finished, before the next one is chosen.
            transform.DOKill();

            yield return null;
        }
    }

    /// <summary>
    /// Instantiates a drill at the gun point facing spawnTarget, grows it over 20% of duration, and
    /// slides it to spawnTarget over duration with an overshooting ease. The collider is off and
    /// the trail width is 0, so it neither collides nor draws a trail until a caller launches it
    /// through DoForceMine. Returns null if instantiation gives nothing.
    /// </summary>
    GameObject SpawnDrillForceToTarget(Vector3 spawnTarget, float duration = 0.5f)
    {
        var spawnPoint = GetFreeGunPoint();
        AudioManager.PlayEvent("missile_launched", spawnPoint.position);

        var toSpawn = (spawnTarget - spawnPoint.position).normalized;
        var rotFromTo = Quaternion.LookRotation(toSpawn);

        var drill = PrefabManager.Instantiate(PrefabNames.ProjectileDrill, spawnPoint.position, rotFromTo);
        if (drill == null)
        {
            return null;
        }

        drill.transform.localScale = Vector3.zero;
        // For a duration of 0.25 the scale-in takes 0.05 s; for 0.5 it takes 0.1 s.
        drill.transform.DOScale(1f, duration * .2f).SetEase(Ease.OutElastic);
        drill.transform.DOMove(spawnTarget, duration).SetEase(Ease.OutBack);

        var collider = drill.GetComponent<Collider>();
        collider.enabled = false;

        var trail = drill.GetComponentInChildren<TrailRenderer>();
        trail.widthMultiplier = 0f;

        return drill;
    }

    /// <summary>
    /// Spawns a mine at the gun point at zero scale, then tweens it to targetPos and scale 1 over
    /// duration. Patterns pass isKinematic true so the mine holds its slot until DoForceMine
    /// releases it. Returns null if instantiation fails, and callers skip that slot.
    /// </summary>
    GameObject SpawnMineMoveToTarget(Vector3 targetPos, float duration, bool isKinematic, bool colliderEnabled)
    {
        var spawnPoint = GetFreeGunPoint();
        AudioManager.PlayEvent("boss_fire_mine", this.transform.position);

        var mine = PrefabManager
            .Instantiate(PrefabNames.BanditMine, spawnPoint.position, Quaternion.identity);
        if (mine == null)
        {
            return null;
        }

        mine.transform.localScale = Vector3.zero;
        // OutBack with overshoot 1.2 carries the mine slightly past its slot before it settles
        // back.
        mine.transform.DOMove(targetPos, duration).SetEase(Ease.OutBack, 1.2f);
        mine.transform.DOScale(1f, duration).SetEase(Ease.OutElastic);

        var rigid = mine.GetComponent<Rigidbody>();
        rigid.isKinematic = isKinematic;

        var collider = mine.GetComponent<Collider>();
        collider.enabled = colliderEnabled;

        return mine;
    }



    /// <summary>
    /// Builds totalY rows of totalX pieces on a vertical plane 50 units to one side of the lander
    /// and 15 units back, then throws each row at the lander. One random slot per row is a honey
    /// orb instead of a mine. Each row launches with one shared velocity, so it keeps its spacing
    /// in flight.
    /// </summary>
    IEnumerator DoShootPatternHorizontalFromSide(bool otherSide)
    {
        yield return null;

        // This and the other patterns read the first tracked Lander, so at least one must be
        // registered.
        var lander = TypedObjectTracking<Lander>.Instances[0];

        // With CountMultiplier 1 this is 5 columns by 2 rows.
        float totalX = 5 * CountMultiplier;
        float totalY = 2 * CountMultiplier;

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 35f;

        var right = transform.right;
        if(otherSide)
        {
            right = -transform.right;
        }

        for (int y = 0; y < totalY; y++)
        {
            // The side is the boss's right, or its left when otherSide is true; the row is placed
            // relative to where the lander is now.
            var center = lander.transform.position + right * 50f - transform.forward * 15f;
            var throwDirection = (Player.Instance.movableRig.transform.position - center).normalized;
            var throwForce = 20f * throwDirection * SpeedupForce;

            var mines = new List<GameObject>();

            // Picks which column gets a honey orb instead of a mine.
            var replaceIndex = Mathf.FloorToInt(Random.Range(0, totalX));

            for (int x = 0; x < totalX; x++)
            {
                // Offsets along forward are (x + 1) * 5 - 5 * totalX / 2, which for 5 columns
                // gives -7.5, -2.5, 2.5, 7.5 and 12.5. Rows use the same rule downward, so 2 rows
                // sit at offsets 0 and 5.
                var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + transform.forward * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);

                // The gun only moves on columns 0, 3, 6 and so on; the mines in between spawn from
                // wherever the gun point is at that moment.
                if(x % 3 == 0)
                {
                    yield return StartCoroutine(DoTryMoveGunTo(targetPos, .25f * ShortenTimers, 3));
                }

                if (x == replaceIndex)
                {
                    var honeys = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                    honeys.transform.localScale = Vector3.zero;
                    honeys.transform.DOScale(1f, .25f);

                    mines.Add(honeys);
                    continue;
                }

                var mine = SpawnMineMoveToTarget(targetPos, 0.5f, true, false);

                if(mine == null)
                {
                    continue;
                }

                mines.Add(mine);
            }

            // Started without waiting, so the gun returns while the row settles.
            StartCoroutine(DoReturnGunHolder());

            yield return new WaitForSeconds(0.5f);

            // Recomputed after the 0.5 s settle so the throw aims at where the lander is now.
            center = lander.transform.position + right * 50f - transform.forward * 15f;
            throwDirection = (lander.transform.position - center).normalized;
            throwForce = 20f * throwDirection * SpeedupForce;

            foreach (var mine in mines)
            {
                if (mine != null)
                {
                    // Every piece in the row gets the same velocity, 20 * SpeedupForce toward the
                    // lander, plus a random spin of magnitude 20.
                    StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
                }
            }

            yield return new WaitForSeconds(1f * ShortenTimers);
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Lays count pieces in a line across the throw direction, in front of and above the boss, with
    /// honey at the ends. It then hands the line to DoKeepSpinningMines, which rotates it and
    /// pushes it toward the lander for 6 s. Mines spawn kinematic but with colliders on, so they
    /// can be hit while held in formation.
    /// </summary>
    IEnumerator DoThrowSpinningMines()
    {
        MaintainDistance = OriginalDistance + 35f;
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var mines = new List<Transform>();
        float count = 5 * CountMultiplier;
        float spaceBetweenX = 5f;

        for (int x = 0; x < count; x++)
        {
            var center = transform.position + Vector3.up * 15f + transform.forward * 15f;
            var throwDirection = (lander.transform.position - center).normalized;
            var right = Vector3.Cross(throwDirection, Vector3.up);
            var throwForce = 20f * throwDirection * SpeedupForce;

            var targetPos = center + right * ((x + 1) * spaceBetweenX - spaceBetweenX * count / 2f);
            yield return StartCoroutine(DoTryMoveGunTo(targetPos, .45f * ShortenTimers, 1));

            // Slots 0 and count - 1 are honey, but count - 1 is only reached when count is a whole
            // number. A count of 5 gives honey at 0 and 4, while 7.5 gives honey only at 0.
            if (x == 0 || x == count - 1)
            {
                var honeys = PrefabManager
                    .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                honeys.transform.localScale = Vector3.zero;
                honeys.transform.DOScale(1f, .25f);

                mines.Add(honeys.transform);
                // Every piece, honey or mine, is scheduled to shrink and be destroyed after 10 s,
                // which outlasts the 6 s spin.
                StartCoroutine(DoScaleOutDestroyAfter(honeys, 10f));
                continue;
            }

            var mine = SpawnMineMoveToTarget(targetPos, .15f, true, true);

            if (mine == null)
            {
                continue;
            }

            mines.Add(mine.transform);
            StartCoroutine(DoScaleOutDestroyAfter(mine, 10f));
        }

        StartCoroutine(DoReturnGunHolder());

        yield return new WaitForSeconds(.15f);

        // The centre and throw direction are frozen here, so DoKeepSpinningMines moves the line
        // along this fixed direction rather than toward the lander's later position.
        var originalCenter = transform.position + Vector3.up * 15f + transform.forward * 15f;
        var originalThrowDirection = (lander.transform.position - originalCenter).normalized;
        var originalRight = Vector3.Cross(originalThrowDirection, Vector3.up);
        StartCoroutine(DoKeepSpinningMines(mines, originalCenter, originalThrowDirection, spaceBetweenX));

        yield return new WaitForSeconds(2f * ShortenTimers);
        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Each frame for 6 s, places every piece on a line through targetLine, rotated about
    /// originalThrowDirection by an angle that grows about 120 degrees per second. After the first
    /// second, the line also slides along the throw direction at 10 * SpeedupForce units per
    /// second. Destroyed pieces are skipped but keep their index, so the spacing does not close up.
    /// </summary>
    IEnumerator DoKeepSpinningMines(List<Transform> mines, Vector3 originalCenter, Vector3 originalThrowDirection, float spaceBetweenX)
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float started = Time.time;
        float until = started + 6f;
        float angle = 0f;
        float posForward = 0f;
        float posForwardAfter = started + 1f;

        var originalRight = Vector3.Cross(originalThrowDirection, Vector3.up).normalized;

        var magnetShoulder = transform.Find("Left/LeftElbow");

        while (Time.time < until)
        {
            yield return null;

            if(Time.time > posForwardAfter)
            {
                posForward += Time.deltaTime * SpeedupForce * 10f;
            }

            var center = transform.position + Vector3.up * 15f + transform.forward * 15f;
            var throwDirection = (lander.transform.position - center).normalized;
            var right = Vector3.Cross(throwDirection, Vector3.up);

            // rotatedRight and targetPosition only steer the magnet hand; the pieces use the
            // frozen originalRight further down.
            var rotatedRight = Quaternion.AngleAxis(angle, originalThrowDirection) * right;
            angle += Time.deltaTime * 360f * .333f;

            var targetPosition = center - throwDirection * 5f + rotatedRight * (2f * spaceBetweenX - spaceBetweenX * mines.Count / 2f);

            // Move magnet hand

            var toTargetPos = targetPosition - magnetShoulder.position;
            // The same 5-unit clamp from the left elbow that DoTryMoveGunTo applies to the gun.
            var newTargetPos = magnetShoulder.position + ((toTargetPos).normalized * Mathf.Min(toTargetPos.magnitude, 5f));

            MagnetHandBusy = true;
            MagnetHand.transform.position = newTargetPos;

            MagnetHand.transform.rotation = Quaternion.LookRotation((toTargetPos).normalized, Vector3.up);
            MagnetHandBusy = false;

            var targetLine = originalCenter + originalThrowDirection * posForward;

            var rotatedOriginalRight = Quaternion.AngleAxis(angle, originalThrowDirection) * originalRight;
            for (int i = 0; i < mines.Count; i++)
            {
                var mine = mines[i];
                if (mine == null)
                {
                    continue;
                }
                // Same centring formula as at spawn: for 5 pieces, offsets run from -7.5 to 12.5
                // along the rotated axis.
                var targetMinePos = targetLine + rotatedOriginalRight * ((i + 1) * spaceBetweenX - spaceBetweenX * mines.Count / 2f);
                mine.position = targetMinePos;
            }
        }
    }

    /// <summary>
    /// Grows a black mine 45 units above the boss in four steps, to scale 1, 2, 5 and 10, with
    /// pauses, then detonates it. Next it releases 12 missiles outward from random points around
    /// the centre, and they then chase the lander. If the mine is destroyed during the build-up,
    /// the coroutine ends early without detonating.
    /// </summary>
    IEnumerator DoThrowGiantBomb()
    {
        MaintainDistance = OriginalDistance + 40f;

        var center = transform.position + Vector3.up * 45f;
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var mine = PrefabManager.Instantiate(PrefabNames.BanditMineBlack, center, Quaternion.identity);
        var mineCollider = mine.GetComponent<Collider>();
        mineCollider.enabled = false;
        var mineBody = mine.GetComponent<Rigidbody>();
        mineBody.isKinematic = true;
        var mineTransform = mine.transform;
        // Starts at 0.01 rather than zero.
        mineTransform.localScale = Vector3.one * .01f;

        ParticleManager.PlayEffectAttachTransform("MineRingsExpand", mine.transform);
        yield return mineTransform.DOScale(1f, .25f * ShortenTimers).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(.5f * ShortenTimers);
        // Unity's overloaded == treats a destroyed object as null, so destroying the mine during
        // any pause cancels the rest of the pattern.
        if (mine == null)
            yield break;

        ParticleManager.PlayEffectAttachTransform("MineRingsExpand", mine.transform);
        yield return mineTransform.DOScale(2f, .25f * ShortenTimers).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(1f * ShortenTimers);
        if (mine == null)
            yield break;

        ParticleManager.PlayEffectAttachTransform("MineRingsExpand", mine.transform);
        yield return mineTransform.DOScale(5f, .25f * ShortenTimers).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(.5f * ShortenTimers);
        if (mine == null)
            yield break;

        ParticleManager.PlayEffectAttachTransform("MineRingsExpand", mine.transform);
        yield return mineTransform.DOScale(10f, .25f * ShortenTimers).SetEase(Ease.OutBack).WaitForCompletion();
        
        yield return new WaitForSeconds(1f * ShortenTimers);
        if (mine == null)
            yield break;

        var mineInstance = mine.GetComponent<BanditMine>();
        mineInstance.TriggerDetonation(true);
        ParticleManager.PlayEffect("MineExplodeLarge", mine.transform.position);

        var colliders = new List<Collider>();

        for(int i =0; i < 12; i++)
        {
            // Start points lie on a sphere of radius 10 around the bomb centre. Each missile faces
            // outward and is pushed outward at 20 units per second before its chase takes over.
            var throwPos = center + Random.onUnitSphere * 10f;
            var toPos = (throwPos - center).normalized;
            var toRot = Quaternion.LookRotation(toPos, Vector3.up);

            var missile = PrefabManager.Instantiate(PrefabNames.BanditMissile, throwPos, toRot);
            var missileCollider = missile.GetComponent<Collider>();
            colliders.Add(missileCollider);
            missileCollider.enabled = false;

            var missileBody = missile.GetComponent<Rigidbody>();
            missileBody.AddForce(toPos * 20f, ForceMode.VelocityChange);

            var missileInstance = missile.GetComponent<BanditMissile>();
            missileInstance.ChaseTarget(lander.gameObject);
        }

        // Colliders stay off through this frame.
        yield return null;

        // Before enabling the colliders, makes every pair of missiles ignore one another so they
        // never collide. With 12 missiles that is 12 * 11 = 132 calls, because each pair is set
        // once from each side.
        foreach (var col in colliders)
        {
            foreach (var other in colliders)
            {
                if (other != col)
                {
                    Physics.IgnoreCollision(col, other);
                }
            }

            col.enabled = true;
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// For 3 * CountMultiplier seconds, repeatedly aims the gun at a point ahead of and to the
    /// right of the boss. Each shot is a drill thrown toward the lander, leading it by up to a
    /// quarter of its velocity. Every 3 s the shots switch to honey orbs for about 1 s.
    /// </summary>
    IEnumerator DoHoseSprayMines()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];
        var landerBody = lander.GetComponent<Rigidbody>();

        MaintainDistance = OriginalDistance + 35f;

        yield return new WaitForSeconds(.25f);

        float until = Time.time + 3f * CountMultiplier;

        float coinsInsteadEvery = 3f;
        float coinsFor = 1f;
        float lastCoinsAt = Time.time;

        int count = 0;

        while (Time.time < until)
        {
            var spawnPoint = GetFreeGunPoint();
            var center = transform.position + Vector3.up * 5f + transform.forward * 10f + transform.right * 10f;
            var throwDirection = (lander.transform.position - center).normalized;
            // SpeedupForce scales only the lead term: 30 times the direction, plus the lander's
            // velocity times a random 0 to 0.25 times SpeedupForce.
            var throwForce = 30f * throwDirection + landerBody.velocity * Random.Range(0f, .25f) * SpeedupForce;

            yield return StartCoroutine(DoTryMoveGunTo(center, .35f * ShortenTimers, 1));

            count++;

            // Once 3 s have passed since lastCoinsAt, every shot is honey. This lasts until a
            // honey shot finishes spawning more than 4 s (coinsInsteadEvery + coinsFor) after
            // lastCoinsAt; that shot resets lastCoinsAt to the current time.
            if (Time.time > lastCoinsAt + coinsInsteadEvery)
            {
                yield return new WaitForSeconds(.1f);
                var honey = PrefabManager.Instantiate(PrefabNames.PickupHoneyBigOrb,
                    center + throwDirection * 2f, Quaternion.identity);
                honey.transform.localScale = Vector3.one * 0.01f;
                yield return honey.transform.DOScale(1f, .25f).WaitForCompletion();
                StartCoroutine(DoForceMine(honey, throwForce, false, Random.onUnitSphere * 20f));

                if (Time.time > lastCoinsAt + coinsInsteadEvery + coinsFor)
                {
                    lastCoinsAt = Time.time;
                }

            }
            else
            {
                // The drill appears 2 units toward the lander from the aim point and turns to face
                // the lander for 0.25 s before launch.
                var newBody = SpawnDrillForceToTarget(center + throwDirection * 2f, .25f);
                float waitUntil = Time.time + .25f;

                while(Time.time < waitUntil)
                {
                    yield return null;

                    // Continue here only skips the turn toward the lander; a null drill is
                    // skipped after the wait below.
                    if(newBody == null)
                    {
                        continue;
                    }

                    var dirToLander = (lander.transform.position - newBody.transform.position).normalized;
                    var lookRotLander = Quaternion.LookRotation(dirToLander, Vector3.up);
                    newBody.transform.rotation = Quaternion.Slerp(newBody.transform.rotation, lookRotLander, Time.deltaTime * 10f);
                }

                if (newBody == null)
                {
                    continue;
                }

                var trail = newBody.GetComponentInChildren<TrailRenderer>();
                // Clearing drops the trail points gathered while the width was 0; width 2 then
                // makes the trail visible from launch onward.
                trail.Clear();
                trail.widthMultiplier = 2f;

                // Launches with the velocity computed before the aim, plus a spin of 10 about the
                // drill's current forward axis.
                StartCoroutine(DoForceMine(newBody, throwForce, false, newBody.transform.forward * 10f));
            }
        }

        // The gun hand is returned only once, after the whole hose run.
        StartCoroutine(DoReturnGunHolder());

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Moves the gun to targetPos, spawns a kinematic mine with its collider off there over 0.25 *
    /// ShortenTimers, and appends it to list only on success. List order therefore follows call
    /// order, and a BanditMine is always what gets spawned.
    /// </summary>
    IEnumerator SpawnAtAddList(PrefabNames name, Vector3 targetPos, List<GameObject> list)
    {
        yield return StartCoroutine(DoTryMoveGunTo(targetPos, .25f * ShortenTimers, 1));

        var mine = SpawnMineMoveToTarget(targetPos, 0.25f * ShortenTimers, true, false);

        if (mine == null)
        {
            yield break;
        }

        list.Add(mine);
    }

    /// <summary>
    /// Runs three circles back to back, each waiting for the previous one to finish launching.
    /// </summary>
    IEnumerator DoMultipleCircleMines()
    {
        float timerMult = Random.Range(0f, 1f) > .5f ? 1f : .5f;

        for(int i = 0; i < 3; i++)
        {
            yield return StartCoroutine(DoCircleMines(timerMult));
        }
    }

    /// <summary>
    /// Rings the lander with 4 * CountMultiplier drills 15 units away, in the plane that faces from
    /// the player's head toward the lander. The drills turn to face the lander for 1 s, then all
    /// launch at 20 * SpeedupForce.
    /// </summary>
    IEnumerator DoCircleMines(float timerMult)
    {
        yield return null;

        var lander = TypedObjectTracking<Lander>.Instances[0];
        var playerFace = Player.Instance.head.transform;

        var landerToFace = (lander.transform.position - playerFace.position).normalized;
        var landerFaceRot = Quaternion.LookRotation(landerToFace, Vector3.up);

        float totalX = 4 * CountMultiplier;

        var mines = new List<GameObject>();

        for (int x = 0; x < totalX; x++)
        {
            // x / totalX * 360 spaces the drills evenly, so 4 drills sit at 0, 90, 180 and 270.
            // The circle is built in XY and then rotated by landerFaceRot.
            var pos = VectorExtension.UnitCircleXY(x / totalX * 360f) * 15f;

            var mine = SpawnDrillForceToTarget(lander.transform.position + landerFaceRot * pos, .5f);
            // Failed spawns are added as null and skipped in both loops below.
            mines.Add(mine);
        }

        // Matches the 0.5 s move in SpawnDrillForceToTarget, so the drills are in place before
        // aiming starts.
        yield return new WaitForSeconds(0.5f);

        float watchUntil = Time.time + 1f;

        while(Time.time < watchUntil)
        {
            yield return null;

            foreach(var mine in mines)
            {
                if(mine == null)
                {
                    continue;
                }

                var dirToLander = (lander.transform.position - mine.transform.position).normalized;
                var lookRotLander = Quaternion.LookRotation(dirToLander, Vector3.up);
                mine.transform.rotation = Quaternion.Slerp(mine.transform.rotation, lookRotLander, Time.deltaTime * 10f);
            }
        }

        foreach(var mine in mines)
        {
            if(mine == null)
            {
                continue;
            }

            var mineCollider = mine.GetComponent<Collider>();
            // The collider is turned on here before the launch.
            mineCollider.enabled = true;

            var dirToLander = (lander.transform.position - mine.transform.position).normalized;
            var lookRotLander = Quaternion.LookRotation(dirToLander, Vector3.up);

            mine.transform.rotation = lookRotLander;
            var trail = mine.GetComponentInChildren<TrailRenderer>();
            trail.Clear();
            trail.widthMultiplier = 2f;
            StartCoroutine(DoForceMine(mine, dirToLander * 20f * SpeedupForce, false, mine.transform.forward * 10f));
        }

        RaccoonAnimator.SetTrigger("Surprised");
    }

    /// <summary>
    /// Builds only the outline of a totalX by totalY grid: the top row, the bottom row, then the
    /// left and right ends of the middle rows. A 3 by 3 grid gives 3 + 3 + 1 + 1 = 8 mines and an
    /// empty centre. After 0.5 s each mine is thrown along its own direction to the lander, so the
    /// square converges on it.
    /// </summary>
    IEnumerator DoHomingSquareMines()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float totalX = 3 * CountMultiplier;
        float totalY = 3 * CountMultiplier;

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 35f;

        var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
        var throwDirection = (lander.transform.position - center).normalized;
        var throwForce = 20f * throwDirection * SpeedupForce;
        var right = Vector3.Cross(throwDirection, Vector3.up);

        var mines = new List<GameObject>();

        for (int x = 0; x < totalX; x++)
        {
            // The top row uses row index 0, written as (1) in the formula; the bottom row uses
            // index totalY - 1, written as (totalY).
            var targetPos = center + Vector3.down * ((1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);
            yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPos, mines));
        }

        for (int x = 0; x < totalX; x++)
        {
            var targetPos = center + Vector3.down * ((totalY) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);
            yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPos, mines));
        }

        // Middle rows run from index 1 to totalY - 2 so the corners are not placed twice.
        for (int y = 1; y < totalY - 1; y++)
        {
            var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((1) * spaceBetweenX - spaceBetweenX * totalX / 2f);
            yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPos, mines));
        }

        for (int y = 1; y < totalY - 1; y++)
        {
            var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((totalX) * spaceBetweenX - spaceBetweenX * totalX / 2f);
            yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPos, mines));
        }

        yield return new WaitForSeconds(.5f);

        foreach(var mine in mines)
        {
            if(mine == null)
            {
                continue;
            }

            // Clears any parent so the mine flies in world space.
            mine.transform.SetParent(null);
            var dir = (lander.transform.position - mine.transform.position).normalized;
            dir = 20f * SpeedupForce * dir;
            StartCoroutine(DoForceMine(mine, dir, false, Random.onUnitSphere * 20f));
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Places four mines at the corners of a 10 by 10 square in front of the boss, with a honey orb
    /// at the centre, and draws a laser along each side. After 2 s it throws all five pieces with
    /// one shared velocity, so the square keeps its shape while the lasers follow it.
    /// </summary>
    IEnumerator DoLaserSquareMines()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 25f;

        var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
        var throwDirection = (lander.transform.position - center).normalized;
        var throwForce = 20f * throwDirection * SpeedupForce;
        var right = Vector3.Cross(throwDirection, Vector3.up);

        var targetPosTopLeft = center + Vector3.up * spaceBetweenY - right * spaceBetweenX;
        var targetPosTopRight = center + Vector3.up * spaceBetweenY + right * spaceBetweenX;
        var targetPosBottomLeft = center - Vector3.up * spaceBetweenY - right * spaceBetweenX;
        var targetPosBottomRight = center - Vector3.up * spaceBetweenY + right * spaceBetweenX;

        var mines = new List<GameObject>();

        // The laser pairing below expects mines[0..3] to be top-left, top-right, bottom-left and
        // bottom-right, in these call orders, which holds when all four spawns succeed.
        yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPosTopLeft, mines));
        yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPosTopRight, mines));
        yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPosBottomLeft, mines));
        yield return StartCoroutine(SpawnAtAddList(PrefabNames.BanditMine, targetPosBottomRight, mines));

        var honey00 = PrefabManager.Instantiate(PrefabNames.PickupHoneyBigOrb, center, Quaternion.identity);
        honey00.transform.localScale = Vector3.zero;
        honey00.transform.DOScale(1f, .25f);
        // The honey becomes mines[4] and is thrown along with the square.
        mines.Add(honey00);

        // Each laser sits at the midpoint of a side and faces across it, using the cross product
        // with up. The right and left lasers reuse the bottom edge's facing and are then turned 90
        // degrees about their forward axis so they run vertically.
        var topLaser = ParticleManager.PlayEffect("MineLaser", 
            Vector3.Lerp(targetPosTopLeft, targetPosTopRight, .5f),
            Quaternion.LookRotation(Vector3.Cross(targetPosTopLeft - targetPosTopRight, Vector3.up).normalized));

        var bottomLaser = ParticleManager.PlayEffect("MineLaser", Vector3.Lerp(targetPosBottomLeft, targetPosBottomRight, .5f),
            Quaternion.LookRotation(Vector3.Cross(targetPosBottomLeft - targetPosBottomRight, Vector3.up).normalized));

        var rightLaser = ParticleManager.PlayEffect("MineLaser", Vector3.Lerp(targetPosTopRight, targetPosBottomRight, .5f),
            Quaternion.LookRotation(Vector3.Cross(targetPosBottomLeft - targetPosBottomRight, Vector3.up).normalized));

        var leftLaser = ParticleManager.PlayEffect("MineLaser", Vector3.Lerp(targetPosTopLeft, targetPosBottomLeft, .5f),
            Quaternion.LookRotation(Vector3.Cross(targetPosBottomLeft - targetPosBottomRight, Vector3.up).normalized));
        rightLaser.transform.Rotate(Vector3.forward, 90f);
        leftLaser.transform.Rotate(Vector3.forward, 90f);

        // Each tracker lasts up to 10 s, well past the 2 s before launch, so the lasers follow the
        // flying mines.
        StartCoroutine(DoKeepLasersBetweenMines(topLaser.transform, mines[0].transform, mines[1].transform, 10f));
        StartCoroutine(DoKeepLasersBetweenMines(bottomLaser.transform, mines[2].transform, mines[3].transform, 10f));
        StartCoroutine(DoKeepLasersBetweenMines(rightLaser.transform, mines[1].transform, mines[3].transform, 10f));
        StartCoroutine(DoKeepLasersBetweenMines(leftLaser.transform, mines[0].transform, mines[2].transform, 10f));

        yield return new WaitForSeconds(2f);

        foreach (var mine in mines)
        {
            if (mine == null)
            {
                continue;
            }

            mine.transform.SetParent(null);
            StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Each frame for the given seconds, keeps laser at the midpoint of the two mines. It stops
    /// early once either mine or the laser is gone, then shrinks the laser over 0.1 s and destroys
    /// it. Only the position is updated, so the laser keeps its starting orientation and length.
    /// </summary>
    IEnumerator DoKeepLasersBetweenMines(Transform laser, Transform mine1, Transform mine2, float seconds)
    {
        float until = Time.time + seconds;

        while (Time.time < until)
        {
            yield return null;

            if (mine1 == null || mine2 == null || laser == null)
            {
                break;
            }

            var between = Vector3.Lerp(mine1.position, mine2.position, .5f);
            laser.position = between;
        }

        if (laser == null)
        {
            yield break;
        }

        yield return laser.DOScale(0f, .1f).WaitForCompletion();
        Destroy(laser.gameObject);
    }

    /// <summary>
    /// Fills a totalX by totalY grid (4 by 4 at start) in front of and above the boss, leaving a
    /// hole around a random cell with honey at its core. It then throws the whole grid horizontally
    /// at the player's rig with one shared velocity.
    /// </summary>
    IEnumerator DoShootGridMines()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float totalX = 4 * CountMultiplier;
        float totalY = 4 * CountMultiplier;

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 35f;

        var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
        // Flattened so the grid flies level instead of dipping toward the player.
        var throwDirection = VectorExtension.FlattenXZ(Player.Instance.movableRig.transform.position - center).normalized;
        var right = Vector3.Cross(throwDirection, Vector3.up);
        var throwForce = 20f * throwDirection * SpeedupForce;

        // Hole centre: with CountMultiplier 1, Random.Range(2, 3) floors to 2, or to 3 at the
        // inclusive upper end, so on a 4 by 4 grid the hole sits toward the right and lower side.
        var randomXDontCreate = Mathf.FloorToInt(Random.Range(2 * CountMultiplier, totalX - 1 * CountMultiplier));
        var randomYDontCreate = Mathf.FloorToInt(Random.Range(2 * CountMultiplier, totalY - 1 * CountMultiplier));

        int range = 2;
        int honeyRange = 1;

        var mines = new List<GameObject>();

        for (int y = 0; y < totalY; y++)
        {
            for (int x = 0; x < totalX; x++)
            {
                var thisPos = new Vector2(x, y);
                var ignoreAround = new Vector2(randomXDontCreate, randomYDontCreate);

                var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);

                if(x % 3 == 0)
                {
                    yield return StartCoroutine(DoTryMoveGunTo(targetPos, .2f * ShortenTimers, 3));
                }

                // Waits 0.05 s per cell, so a 4 by 4 grid takes at least 0.8 s plus the gun moves.
                yield return new WaitForSeconds(.05f);

                // Cells within distance 1 of the hole centre become honey, which is the centre and
                // its four neighbours. Cells farther than 1 but within 2 stay empty, such as
                // diagonals at about 1.41 and cells two steps away in a straight line. All other
                // cells get mines.
                var distance = Vector2.Distance(thisPos, ignoreAround);
                if (distance <= range)
                {
                    if (distance <= honeyRange)
                    {
                        var honey = PrefabManager
                            .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                        honey.transform.localScale = Vector3.zero;
                        honey.transform.DOScale(1f, .25f);
                        mines.Add(honey);
                    }
                    continue;
                }

                var mine = SpawnMineMoveToTarget(targetPos, 0.25f, true, false);

                if (mine == null)
                {
                    continue;
                }

                mines.Add(mine);
            }
        }

        StartCoroutine(DoReturnGunHolder());

        yield return new WaitForSeconds(.25f);

        foreach (var mine in mines)
        {
            if (mine != null)
            {
                mine.transform.SetParent(null);
                StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
            }
        }

        yield return new WaitForSeconds(4f * ShortenTimers);
        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Row by row, lays totalX pieces across the throw direction above and in front of the boss,
    /// with one random honey slot. Each row is thrown at the lander with a shared velocity plus a
    /// random vertical push of -10 to 10. The centre and direction are recomputed every row, so
    /// later rows follow the boss and the lander.
    /// </summary>
    IEnumerator DoThrowMinesPatternA()
    {
        yield return null;

        var lander = TypedObjectTracking<Lander>.Instances[0];

        float totalX = 5 * CountMultiplier;
        float totalY = 2 * CountMultiplier;

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 35f;

        for (int y = 0; y < totalY; y++)
        {
            var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
            var throwDirection = (lander.transform.position - center).normalized;
            var right = Vector3.Cross(throwDirection, Vector3.up);
            var throwForce = 20f * throwDirection * SpeedupForce;

            var mines = new List<GameObject>();

            var replaceIndex = Mathf.FloorToInt(Random.Range(0, totalX));

            for (int x = 0; x < totalX; x++)
            {
                var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);
                // The gun moves to every slot, 0.35 * ShortenTimers each, so a 5-slot row takes
                // 1.75 s at base difficulty.
                yield return StartCoroutine(DoTryMoveGunTo(targetPos, .35f * ShortenTimers, 1));

                if(x == replaceIndex)
                {
                    var honeys = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                    honeys.transform.localScale = Vector3.zero;
                    honeys.transform.DOScale(1f, .25f);

                    mines.Add(honeys);
                    continue;
                }

                var mine = SpawnMineMoveToTarget(targetPos, 0.25f, true, false);

                if (mine == null)
                {
                    continue;
                }

                mines.Add(mine);
            }

            StartCoroutine(DoReturnGunHolder());

            yield return new WaitForSeconds(0.25f);

            center = transform.position + Vector3.up * 25f + transform.forward * 15f;
            throwDirection = (lander.transform.position - center).normalized;
            throwForce = 20f * throwDirection * SpeedupForce + Vector3.up * Random.Range(-10f, 10f);

            foreach(var mine in mines)
            {
                if(mine != null)
                {
                    StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
                }
            }

            yield return new WaitForSeconds(1f * ShortenTimers);
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Column version of pattern A: totalY pieces are stacked vertically and aimed at the player's
    /// rig instead of the lander, with a random push along the boss's right of -10 to 10. totalX is
    /// 1 * CountMultiplier; at 1.5 the loop runs x = 0 and 1, giving two columns.
    /// </summary>
    IEnumerator DoThrowMinesPatternB()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float totalX = 1 * CountMultiplier;
        float totalY = 5 * CountMultiplier;

        float spaceBetweenX = 5f;
        float spaceBetweenY = 5f;

        MaintainDistance = OriginalDistance + 35f;

        for (int x = 0; x < totalX; x++)
        {
            var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
            var throwDirection = (Player.Instance.movableRig.transform.position - center).normalized;
            var right = Vector3.Cross(throwDirection, Vector3.up);
            var throwForce = 20f * throwDirection * SpeedupForce;
            var mines = new List<GameObject>();

            var replaceIndex = Mathf.FloorToInt(Random.Range(0, totalY));

            for (int y = 0; y < totalY; y++)
            {
                // The column offset along right is (x + 1) * 5 - 5 * totalX / 2, which is 2.5 when
                // totalX is 1.
                var targetPos = center + Vector3.down * ((y + 1) * spaceBetweenY - spaceBetweenY * totalY / 2f) + right * ((x + 1) * spaceBetweenX - spaceBetweenX * totalX / 2f);
                yield return StartCoroutine(DoTryMoveGunTo(targetPos, .35f * ShortenTimers, 1));

                if (y == replaceIndex)
                {
                    var honeys = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                    honeys.transform.localScale = Vector3.zero;
                    honeys.transform.DOScale(1f, .25f);

                    mines.Add(honeys);
                    continue;
                }

                var mine = SpawnMineMoveToTarget(targetPos, 0.25f, true, false);

                if (mine == null)
                {
                    continue;
                }

                mines.Add(mine);
            }

            StartCoroutine(DoReturnGunHolder());

            yield return new WaitForSeconds(0.25f);

            center = transform.position + Vector3.up * 25f + transform.forward * 15f;
            throwDirection = (Player.Instance.movableRig.transform.position - center).normalized;
            throwForce = 20f * throwDirection * SpeedupForce + transform.right * Random.Range(-10f, 10f);

            foreach (var mine in mines)
            {
                if (mine != null)
                {
                    StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
                }
            }

            yield return new WaitForSeconds(1f * ShortenTimers);
        }

        yield return new WaitForSeconds(1f * ShortenTimers);

        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Lays totalY concentric rings of mines in the boss's facing plane, with radius (y + 2) * 5
    /// and one piece roughly every 5 units of circumference. It adds a honey orb at the centre,
    /// then throws everything at the player's rig with one velocity.
    /// </summary>
    IEnumerator DoThrowMinesPatternCircle()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        float totalY = 2 * CountMultiplier;

        float spaceBetweenY = 5f;

        int yOffset = 2;

        var mines = new List<GameObject>();

        // Sets an absolute distance of 60 + totalY * 10 rather than OriginalDistance plus a
        // margin: 80 for totalY 2 and 90 for totalY 3.
        MaintainDistance = 60f + totalY * spaceBetweenY * 2f;

        var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
        for (int y = 0; y < totalY; y++)
        {
            // Ring radii are 10 for y 0 and 15 for y 1.
            float radius = (y + yOffset) * spaceBetweenY;
            float circumference = (2 * 3.14f) * radius;
            // For radius 10, the circumference is 62.8, totalX is 12.56 and the step is 28.66
            // degrees. The loop runs x = 0 to 12, giving 13 mines with the last at about 344
            // degrees.
            float totalX = circumference / 5f;
            float spaceBetweenX = 360f / totalX;

            for (int x = 0; x < totalX; x++)
            {
                var targetPos = center + Quaternion.AngleAxis(x * spaceBetweenX, transform.forward) * transform.right * radius;

                if (x % 3 == 0)
                {
                    yield return StartCoroutine(DoTryMoveGunTo(targetPos, .2f * ShortenTimers, 3));
                }

                yield return new WaitForSeconds(0.05f);

                // The inner ring is all honey only when totalY > 2, which means CountMultiplier
                // above 1.
                if (y == 0 && totalY > 2)
                {
                    var honeys = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, targetPos, Quaternion.identity);
                    honeys.transform.localScale = Vector3.zero;
                    honeys.transform.DOScale(1f, .25f);

                    mines.Add(honeys);
                    continue;
                }

                var mine = SpawnMineMoveToTarget(targetPos, 0.25f, true, false);

                if (mine == null)
                {
                    continue;
                }

                mines.Add(mine);
            }
        }

        StartCoroutine(DoReturnGunHolder());
 
        var honey = PrefabManager.Instantiate(PrefabNames.PickupHoneyBigOrb, center, Quaternion.identity);
        honey.transform.localScale = Vector3.zero;
        honey.transform.DOScale(1f, .25f);
        mines.Add(honey);

        var throwDirection = (Player.Instance.movableRig.transform.position - center).normalized;
        var throwForce = 20f * throwDirection * SpeedupForce;

        foreach (var mine in mines)
        {
            if (mine != null)
            {
                mine.transform.SetParent(null);
                StartCoroutine(DoForceMine(mine, throwForce, false, Random.onUnitSphere * 20f));
            }
        }

        yield return new WaitForSeconds(3 * ShortenTimers);
        MaintainDistance = OriginalDistance;
    }

    /// <summary>
    /// Moves two missiles from the aim point to the lander's start position over 5 + 2 *
    /// ShortenTimers seconds. They are offset sideways, or up, by 20 * sin and -20 * sin of one
    /// full wave, so they cross at the start, middle and end. With spawnMines set, each missile
    /// drops a half-scale mine every 0.125 s, or a honey orb near a crossing, and each drop lasts 5
    /// s.
    /// </summary>
    IEnumerator DoShootMissilesPatternSineWaveA(bool upInsteadOfRight, bool spawnMines)
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var center = transform.position + Vector3.up * 25f + transform.forward * 15f;
        var landerPos = lander.transform.position;

        var toLander = (landerPos - center);
        // right is horizontal and perpendicular to the line toward the lander; upInsteadOfRight
        // replaces it with world up.
        var right = Vector3.Cross(toLander, Vector3.up).normalized;

        if(upInsteadOfRight)
        {
            right = Vector3.up;
        }

        var landerRot = Quaternion.LookRotation(toLander.normalized, Vector3.up);

        Vector3 startSinPos = center;
        Vector3 startNSinPos = center;

        yield return StartCoroutine(DoTryMoveGunTo(center, .15f * ShortenTimers, 1));

        var sinMissile = PrefabManager.Instantiate(PrefabNames.BanditMissile, startSinPos, landerRot);
        var NSinMissile = PrefabManager.Instantiate(PrefabNames.BanditMissile, startNSinPos, landerRot);

        Vector3 lastSinPos = startSinPos;
        Vector3 lastNSinPos = startNSinPos;

        var sinCollider = sinMissile.GetComponent<Collider>();
        var NSinCollider = NSinMissile.GetComponent<Collider>();
        // Both missiles start at the same point, so they are set to ignore each other.
        Physics.IgnoreCollision(sinCollider, NSinCollider);

        float started = Time.time;

        float duration = 5f + ShortenTimers * 2f;
        float until = started + duration;

        float lastSpawnAt = started;
        float spawnEvery = .125f;

        while (Time.time < until)
        {
            yield return null;

            var spawnMinesThisTime = spawnMines && Time.time > lastSpawnAt + spawnEvery;

            if (spawnMinesThisTime)
            {
                lastSpawnAt = Time.time;
            }

            // remaining runs from 0 at the start to 1 at until.
            float remaining = (Time.time - started) / (until - started);

            var targetPos = Vector3.LerpUnclamped(center, landerPos, remaining);

            if (sinMissile != null)
            {
                // Adding 2π leaves the sine unchanged. At remaining 0.25 the offset is +20, at 0.5
                // it is 0, and at 0.75 it is -20.
                float amplitude = Mathf.Sin(remaining * 2f * Mathf.PI + (2f * Mathf.PI));
                var sinPos = targetPos + right * amplitude * 20f;
                sinMissile.transform.position = sinPos;

                var sinToPos = (sinPos - lastSinPos).normalized;

                // A zero step, on a frame where the position did not change, skips the rest of
                // this frame's loop body, including the mirror missile.
                if(VectorExtension.IsZeroEpsilon(sinToPos))
                {
                    continue;
                }

                var sinRot = Quaternion.LookRotation(sinToPos, Vector3.up);
                sinMissile.transform.rotation = sinRot;

                if (spawnMinesThisTime)
                {
                    // |amplitude| below 0.25 means within about 14.5 degrees of a crossing, which
                    // is about 4% of the run on either side; drops there are honey, and elsewhere
                    // they are mines.
                    if (Mathf.Abs(amplitude) < .25f)
                    {
                        var honey = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, lastSinPos - sinToPos * 5f, Quaternion.identity);
                        honey.transform.localScale = Vector3.one * 0.01f;
                        honey.transform.DOScale(.5f, .25f).SetEase(Ease.OutBack);

                        StartCoroutine(DoScaleOutDestroyAfter(honey, 5f));
                    }
                    else
                    {
                        var mine = PrefabManager
                        .Instantiate(PrefabNames.BanditMine, lastSinPos - sinToPos * 5f, Quaternion.identity);
                        mine.transform.localScale = Vector3.one * 0.01f;
                        mine.transform.DOScale(.5f, .25f).SetEase(Ease.OutBack);

                        StartCoroutine(DoScaleOutDestroyAfter(mine, 5f));
                    }
                }

                lastSinPos = sinPos;
            }

            if (NSinMissile != null)
            {
                float amplitude = -Mathf.Sin(remaining * 2f * Mathf.PI + (2f * Mathf.PI));
                var NSinPos = targetPos + right * amplitude * 20f;
                NSinMissile.transform.position = NSinPos;

                var NSinToPos = (NSinPos - lastNSinPos).normalized;

                if (VectorExtension.IsZeroEpsilon(NSinToPos))
                {
                    continue;
                }

                var NSinRot = Quaternion.LookRotation(NSinToPos, Vector3.up);
                NSinMissile.transform.rotation = NSinRot;

                if (spawnMinesThisTime)
                {
                    if (Mathf.Abs(amplitude) < .25f)
                    {
                        var honey = PrefabManager
                        .Instantiate(PrefabNames.PickupHoneyBigOrb, lastNSinPos - NSinToPos * 5f, Quaternion.identity);
                        honey.transform.localScale = Vector3.one * 0.01f;
                        honey.transform.DOScale(.5f, .25f).SetEase(Ease.OutBack);

                        StartCoroutine(DoScaleOutDestroyAfter(honey, 5f));
                    }
                    else
                    {
                        var mine = PrefabManager
                        .Instantiate(PrefabNames.BanditMine, lastNSinPos - NSinToPos * 5f, Quaternion.identity);
                        mine.transform.localScale = Vector3.one * 0.01f;
                        mine.transform.DOScale(.5f, .25f).SetEase(Ease.OutBack);

                        StartCoroutine(DoScaleOutDestroyAfter(mine, 5f));
                    }
                }


                lastNSinPos = NSinPos;
            }
        }

        // Missiles that survive the run explode at the end; destroyed ones are skipped.
        if (sinMissile != null)
        {
            sinMissile.GetComponent<BanditMissile>().PlayExplosionEffect();
            Destroy(sinMissile);
        }

        if (NSinMissile != null)
        {
            NSinMissile.GetComponent<BanditMissile>().PlayExplosionEffect();
            Destroy(NSinMissile);
        }

        StartCoroutine(DoReturnGunHolder());
    }

    /// <summary>
    /// Fires 2 * CountMultiplier sine runs without drops, 4 * ShortenTimers apart and not awaited,
    /// alternating the up axis (even i) and the sideways axis. At base values that is two runs 4 s
    /// apart, each lasting 7 s, so they overlap.
    /// </summary>
    IEnumerator DoShootMissilesPatthernSinWaveAMulti()
    {
        for (int i = 0; i < 2 * CountMultiplier; i++)
        {
            StartCoroutine(DoShootMissilesPatternSineWaveA(i % 2 == 0, false));
            yield return new WaitForSeconds(4f * ShortenTimers);
        }
    }

    /// <summary>
    /// Releases a held piece into free flight: an optional grow-in, then no drag, no gravity,
    /// non-kinematic, collider on, and velocity and spin changes. Every piece launched this way is
    /// scheduled for removal 10 s later. Returns at once if the piece is already destroyed.
    /// </summary>
    IEnumerator DoForceMine(GameObject mine, Vector3 throwForce, bool spawnDelay, Vector3 angularVelocity)
    {
        if (mine == null)
        {
            yield break;
        }

        var mineCollider = mine.GetComponent<Collider>();
        var mineBody = mine.GetComponent<Rigidbody>();

        if(spawnDelay)
        {
            mineCollider.enabled = false;
            mineBody.isKinematic = true;
            mine.transform.localScale = Vector3.one * 0.01f;
            yield return mine.transform.DOScale(1f, .25f).SetEase(Ease.OutBack).WaitForCompletion();

            yield return new WaitForSeconds(.25f);
        }

        ParticleManager.PlayEffect("ShinyBurst", mine.transform.position);

        mineBody.angularDrag = 0f;
        mineBody.drag = 0f;
        mineBody.useGravity = false;
        mineBody.isKinematic = false;

        mineCollider.enabled = true;

        // VelocityChange applies the speed directly, so 20 * SpeedupForce means that many units
        // per second whatever the prefab's mass.
        mineBody.AddForce(throwForce, ForceMode.VelocityChange);
        mineBody.AddTorque(angularVelocity, ForceMode.VelocityChange);

        StartCoroutine(DoScaleOutDestroyAfter(mine, 10f));
    }

    /// <summary>
    /// Waits the given seconds, shrinks the object to 0.01 over 0.25 s, then destroys it. Both null
    /// checks are needed, because the object can be destroyed elsewhere during the wait or during
    /// the shrink.
    /// </summary>
    IEnumerator DoScaleOutDestroyAfter(GameObject go, float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (go == null)
        {
            yield break;
        }

        yield return go.transform.DOScale(0.01f, .25f).SetEase(Ease.InBack).WaitForCompletion();

        if (go == null)
        {
            yield break;
        }

        Destroy(go);
    }
}
