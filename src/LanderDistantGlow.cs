/*
 * Shows a pulsing glow billboard on the lander while it is at least glowStartDistance from the
 * player's head, with alpha fading in over glowFadeRange beyond that. The coroutine started on
 * enable detaches this object from the lander. It then alternates between waiting while the lander
 * is close and an inner per-frame loop that pops the glow in, follows the lander and faces the
 * head.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LanderDistantGlow : MonoBehaviour
{
    [Range(1.0f, 150.0f)]
    public float glowStartDistance;

    [Range(1.0f, 150.0f)]
    public float glowFadeRange;

    public Renderer _renderer;

    public void OnEnable()
    {
        StartCoroutine(DoUpdate());
    }

    private IEnumerator DoUpdate ()
    {
        var head = Player.Instance.head;
        var lander = GetComponentInParent<Lander>();

        var material = _renderer.material;

        // Once detached, the glow is placed on the lander by hand each frame, so the lander's
        // rotation and scale do not carry over.
        transform.SetParent(null);
        float glowFadeRangeInv = 1.0f / glowFadeRange;

        while (true) {
            var ofs = lander.transform.position - head.transform.position;
            float lenSqr = ofs.sqrMagnitude;

            if (lenSqr >= glowStartDistance*glowStartDistance) { 
                transform.DOKill(true);
                transform.localScale = Vector3.zero;
                transform.DOScale(1.0f, 0.35f).SetEase(Ease.OutBack);

                _renderer.gameObject.SetActive(true);

                while (true) {
                    var ofsCurr = lander.transform.position - head.transform.position;
                    float lenCurr = ofsCurr.SafeMagnitude();

                    if (lenCurr < glowStartDistance) {
                        break;
                    }

                    // Example: with start 50 and fade range 25, a distance of 62.5 gives alpha
                    // 0.5, and full opacity is reached at 75.
                    float alpha = Mathf.Lerp( 0.0f, 1.0f, (lenCurr - glowStartDistance) * glowFadeRangeInv );
                    alpha = Mathf.Clamp01(alpha);

                    float pulsate = 0.5f + 0.5f * Mathf.Sin(6 * Time.time);
                    material.color = Color.Lerp(Color.white, Color.yellow, pulsate).WithAlpha(alpha);

                    transform.position = lander.transform.position;
                    transform.LookAt(head.transform, Vector3.up);

                    yield return null;
                }

                {
                    transform.DOKill();
                    _renderer.gameObject.SetActive(false);
                }
            }

            yield return null;
        }
    }
}
