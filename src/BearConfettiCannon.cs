/*
 * After 1.5 s the cannon plays a blip and bounces up to full scale over 0.75 s. Timing seconds
 * later it fires confetti, kicks the launcher back and plays a sound.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class BearConfettiCannon : MonoBehaviour
{
    public Transform Launcher;
    public ParticleSystem Confetti;
    public float timing = 2f;

    private void OnEnable()
    {
        StartCoroutine(DeployConfetti());
    }

    private void OnDisable()
    {
        // Scale returns to zero so the next enable grows the cannon from nothing again.
        transform.localScale = Vector3.zero;
    }

    private IEnumerator DeployConfetti()
    {
        yield return new WaitForSeconds(1.5f);

        ParticleManager.PlayEffect("BlipEnemy", transform.position);

        transform.DOScale(Vector3.one, 0.75f).SetEase(Ease.InOutBounce);

        yield return new WaitForSeconds(timing);
        Confetti.Play();
        Launcher.DOPunchRotation(new Vector3(-40f, 0f, 0f), 0.5f, 10, 1f);
        AudioManager.PlayEvent("new_hs_confetti", Confetti.transform.position);
    }
}
