/*
 * Runs a trigger ring that a Lander flies through. Enabling registers the ring, takes its own ring
 * material and starts the spawn animation. Game-state changes then scale it in on entering Title
 * or FirstTimeStartup and out on leaving them. Open and close coroutines are coordinated through
 * openFunc and closeFunc, so a new open waits for a running close to finish. A Lander entering an
 * enabled ring plays effects, collapses the ring and raises EventLanderEntered for subclasses. A
 * disabled ring instead briefly pops up its how-to-unlock label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class InteractiveRing : MonoBehaviour
{
    public delegate void LanderEvent(Lander lander, InteractiveRing ring);
    
    public GameObject PrefabLightRing;
    public LanderEvent EventLanderEntered;
    /// <summary>
    /// Gates OnTriggerEnter. When false, entry plays no effects and raises no event, and only the
    /// how-to-unlock label may show.
    /// </summary>
    public bool Enabled = true;
    public bool ShowHowToUnlock = true;

    public GameObject ScaleNode;
    public Renderer Ring;
    public LayerMask PlayerMask;
    public Light lightNode;

    public TMP_Text Label;
    public Transform LabelNotUnlocked;
    public Transform InstructionsLabel;
    public Transform HowToUnlockInstructionsLabel;

    protected virtual void OnEnable()
    {
        if (InstructionsLabel != null)
            InstructionsLabel.gameObject.SetActive(false);

        // The child is looked up by name on every enable, which replaces any inspector value. It
        // stays null when no such child exists, and every use checks for that.
        LabelNotUnlocked = transform.Find("LabelNotUnlocked");

        if (HowToUnlockInstructionsLabel != null)
            HowToUnlockInstructionsLabel.gameObject.SetActive(false);

        TypedObjectTracking<InteractiveRing>.OnEnable(this);

        selfCollider = GetComponent<Collider>();
        // Reading Renderer.material gives this renderer its own material instance, so the _Alpha
        // fades below change only this ring.
        RingMaterial = Ring.material;
        selfCollider = GetComponent<Collider>();
        startLocalPos = transform.localPosition;
        // Clearing the handles on each enable means the ScaleIn below does not wait on a close
        // handle left over from before the object was disabled.
        openFunc = null;
        closeFunc = null;
        this.ScaleIn();

        EventManager.Instance.EventGameStateChanged += OnGameStateChange;
    }
    protected virtual void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChange;
        TypedObjectTracking<InteractiveRing>.OnDisable(this);
    }

    /// <summary>
    /// Handles of the running open, close and label-follow coroutines. A non-null openFunc or
    /// closeFunc marks that animation as in progress.
    /// </summary>
    protected IEnumerator openFunc, closeFunc, followFunc;

    protected bool ScaledIn = false;
    Material RingMaterial;

    private Vector3 startLocalPos;

    Collider selfCollider;

    /// <summary>
    /// Turns Label every frame so its forward axis points from the player's head toward the label.
    /// It runs until it is stopped through followFunc.
    /// </summary>
    IEnumerator DoLabelFollowPlayer()
    {
        yield return null;
        yield return null;

        Transform label = Label.transform;
        Transform player = Player.Instance.head.transform;
        while(true)
        {
            Vector3 dir = (label.position - player.position).normalized; 
            Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
            label.rotation = rot;

            yield return null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.gameObject.IsInLayerMask((int)PlayerMask))
            return;

        Lander lander = other.gameObject.GetComponent<Lander>();
        if (lander == null)
            return;


        if (Enabled)
        {
            if (lander.controller != null)
                lander.controller.DoHapticPulsateShort(1f);


            lander.PlayEffectBodyFlash(1f);
            lander.PlayEffectRingOutFacingCamera();
            lander.PlayEffectTwirlFlare();
            // SpinScaleDown turns the collider off, so the same pass cannot raise the event again
            // until the ring is scaled back in.
            SpinScaleDown();

            if (EventLanderEntered != null)
                EventLanderEntered(lander, this);

            if(InstructionsLabel != null)
            {
                Vector3 playerPos = Player.Instance.head.transform.position;
                // The direction is flattened to the XZ plane, so the label turns only about the
                // vertical axis and stays upright whatever the head height.
                Vector3 labelDir = (InstructionsLabel.position - playerPos).FlattenXZ().normalized;
                Quaternion labelRot = Quaternion.LookRotation(labelDir, Vector3.up);
                InstructionsLabel.rotation = labelRot;
                // Completing running tweens also runs the earlier OnComplete that restores full
                // scale, so the scale read below is the real size and not a half-shrunk one.
                InstructionsLabel.DOComplete(true);

                InstructionsLabel.gameObject.SetActive(true);
                Vector3 scale = InstructionsLabel.transform.localScale;
                InstructionsLabel.localScale = Vector3.zero;
                // The label grows over 0.25 s and holds. From 2.25 s it shrinks for 0.25 s, and at
                // about 2.5 s it is hidden with its scale restored for the next show.
                InstructionsLabel.DOScale(scale, 0.25f).SetEase(Ease.OutBack);

                InstructionsLabel.DOScale(0f, 0.25f).SetDelay(2.25f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    InstructionsLabel.localScale = scale;
                    InstructionsLabel.gameObject.SetActive(false);
                });
            }
        }
        else if(ShowHowToUnlock && HowToUnlockInstructionsLabel != null)
        {
            // A disabled ring shows the same 2.5 s pop-up, but it uses the how-to-unlock label and
            // only does so when ShowHowToUnlock is set.
            Vector3 playerPos = Player.Instance.head.transform.position;
            Vector3 labelDir = (HowToUnlockInstructionsLabel.position - playerPos).FlattenXZ().normalized;
            Quaternion labelRot = Quaternion.LookRotation(labelDir, Vector3.up);
            HowToUnlockInstructionsLabel.rotation = labelRot;
            HowToUnlockInstructionsLabel.DOComplete(true);

            HowToUnlockInstructionsLabel.gameObject.SetActive(true);
            Vector3 originalScale = HowToUnlockInstructionsLabel.transform.localScale;
            HowToUnlockInstructionsLabel.localScale = Vector3.zero;
            HowToUnlockInstructionsLabel.DOScale(originalScale, 0.25f).SetEase(Ease.OutBack);

            HowToUnlockInstructionsLabel.DOScale(0f, 0.25f).SetDelay(2.25f).SetEase(Ease.InBack).OnComplete(() =>
            {
                HowToUnlockInstructionsLabel.localScale = originalScale;
                HowToUnlockInstructionsLabel.gameObject.SetActive(false);
            });
        }


    }

    public void ScaleIn()
    {
        StartCoroutine(DoScaleIn());
    }

    /// <summary>
    /// Waits for any running close to finish, then reactivates the visuals and grows the ring from
    /// 0.01 to 6.2 scale. The collider is enabled only after the grow tween completes, so entry
    /// cannot trigger mid-spawn.
    /// </summary>
    IEnumerator DoScaleIn()
    {
        while (closeFunc != null)
            yield return null;

        if (Enabled)
            Label.gameObject.SetActive(true);
        ScaleNode.gameObject.SetActive(true);

        this.StopAndNullify(ref followFunc);
        followFunc = DoLabelFollowPlayer();
        StartCoroutine(followFunc);

        foreach(var particles in this.GetComponentsInChildren<ParticleSystem>())
        {
            var particlesEmission = particles.emission;
            particlesEmission.enabled = true;
        }
        if (lightNode != null)
            lightNode.enabled = true;

        Label.transform.DOScale(1f, 0.1f);
        if (LabelNotUnlocked != null)
            LabelNotUnlocked.DOScale(1f, 0.1f);

        ScaleNode.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack);

        RingMaterial.DOFloat(1f, "_Alpha", 0.25f);

        transform.localPosition = startLocalPos;
        transform.localScale = Vector3.one * 0.01f;
        AudioManager.PlayEvent("del_ring_spawn", this.transform.position);
        yield return new WaitForSeconds(0.15f);
        ParticleManager.PlayEffect("ShinyBurstRing", this.transform.position, this.transform.rotation);
        ParticleManager.PlayEffect("BurstRays", this.transform.position, this.transform.rotation);

        yield return this.transform.DOScale(6.2f, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();

        selfCollider.enabled = true;
    }

    /// <summary>
    /// Only one close animation runs at a time. Calls made while closeFunc is set are ignored, and
    /// the shared handle blocks SpinScaleDown as well.
    /// </summary>
    public void ScaleDown()
    {
        if (closeFunc != null)
            return;

        closeFunc = DoScaleDown();
        StartCoroutine(closeFunc);
    }

    /// <summary>
    /// Fades and shrinks the inner parts while the ring expands to scale 10 over 0.3 s. It then
    /// zeroes the ring's scale, hides Label and ScaleNode and stops particle emission.
    /// </summary>
    IEnumerator DoScaleDown()
    {
        while (openFunc != null)
            yield return null;

        this.StopAndNullify(ref followFunc);

        if (lightNode != null)
            lightNode.enabled = false;
        selfCollider.enabled = false;

        RingMaterial.DOFloat(0f, "_Alpha", 0.25f); //just make it alpha
        ScaleNode.transform.DOScale(0f, 0.25f).SetEase(Ease.OutBack);

        Label.transform.DOScale(0f, 0.1f);
        if (LabelNotUnlocked != null)
            LabelNotUnlocked.DOScale(0f, 0.1f);

        yield return this.transform.DOScale(10f, 0.3f).SetEase(Ease.OutCubic).WaitForCompletion();

        // Since no yield follows, the cleanup below completes before a waiting DoScaleIn can act
        // on the cleared handle.
        closeFunc = null;

        this.transform.localScale = Vector3.zero;
        Label.gameObject.SetActive(false);
        ScaleNode.gameObject.SetActive(false);

        foreach(var particles in this.GetComponentsInChildren<ParticleSystem>())
        {
            var particlesEmission = particles.emission;
            particlesEmission.enabled = false;
        }
    }

    public void SpinScaleDown()
    {
        if (closeFunc != null)
            return;


        closeFunc = DoSpinScaleDown();
        StartCoroutine(closeFunc);
    }

    /// <summary>
    /// Works like DoScaleDown, but it also plays the burst effects and leaves the ring at scale 10
    /// with Label and ScaleNode still active. DoScaleIn later resets the scale to 0.01.
    /// </summary>
    IEnumerator DoSpinScaleDown()
    {
        while (openFunc != null) //wait for open to complete first
            yield return null;

        if(lightNode != null)
        lightNode.enabled = false;
        selfCollider.enabled = false;

        ScaleNode.transform.DOScale(0f, 0.25f).SetEase(Ease.OutBack);
        Label.transform.DOScale(0f, 0.2f);
        if (LabelNotUnlocked != null)
            LabelNotUnlocked.DOScale(0f, 0.1f);

        ParticleManager.PlayEffect("ShinyBurstRing", this.transform.position, this.transform.rotation);
        ParticleManager.PlayEffect("BurstRays", this.transform.position, this.transform.rotation);
        RingMaterial.DOFloat(0f, "_Alpha", 0.25f); //just make it alpha

        yield return this.transform.DOScale(10f, 0.3f).SetEase(Ease.OutCubic).WaitForCompletion();

        closeFunc = null;

        foreach(var particles in this.GetComponentsInChildren<ParticleSystem>())
        {
            var particlesEmission = particles.emission;
            particlesEmission.enabled = false;
        }
    }

    /// <summary>
    /// Entering Title or FirstTimeStartup scales the ring in once, and leaving either scales it out
    /// once. Example: going from Title to Game skips the first branch; with ScaledIn true, it then
    /// calls ScaleDown and clears the flag.
    /// </summary>
    public virtual void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (newState == GameState.Title || newState == GameState.FirstTimeStartup)
        {
            if(!ScaledIn)
            {
                ScaleIn();
                ScaledIn = true;
            }
        }

        if (oldState == GameState.Title || oldState == GameState.FirstTimeStartup)
        {
            if (ScaledIn)
            {
                ScaleDown();
                ScaledIn = false;
            }
        }
    }
}
