/*
 * Randomizes a tree's size and which of three tops is shown, and shakes it when the lander or a
 * player controller passes through its trigger. The shake tilts the tree along the horizontal
 * motion, with strength scaled by speed. It also plays rustle effects and sound, flashes the
 * lander and pulses haptics.
 */
using UnityEngine;
using DG.Tweening;

public class Tree : MonoBehaviour
{
    private void OnEnable()
    {
        transform.localScale = Vector3.one * Random.Range(0.9f, 1.2f);

        int numTrees = 3;
        int treeEnable = Random.Range(0, numTrees);
        for (int i = 0; i < numTrees; i++)
        {
            // Children must be named Top01 to Top03, since Find returns null for a missing name
            // and SetActive would then throw.
            transform.Find("Top0" + (i + 1)).gameObject.SetActive(i == treeEnable);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // While a shake is still running, further triggers are ignored.
        if (DOTween.IsTweening(transform))
        {
            return;
        }

        var lander = other.GetComponent<Lander>();
        // A Lander is looked for on the collider itself, and only when none is found is a
        // controller searched for in its parents.
        var controller = lander != null ? lander.controller : other.GetComponentInParent<PlayerControllerLander>();

        if (lander == null && controller == null)
        {
            return;
        }

        Vector3 velocity = lander != null ? lander.body.velocity : controller.input.GetThrowVelocity();

        // Only a found controller leads to a shake, so a lander without a controller has no
        // effect.
        if (controller != null)
        {
            var fixedVel = velocity.FlattenXZ().normalized;
            // Speed 0 gives 0.25 × 40 = 10°, speed 12.5 gives 0.625 × 40 = 25°, and speed 25 or
            // more gives 40°.
            float force = Mathf.Lerp(0.25f, 1f, Mathf.Clamp01(velocity.magnitude / 25f)) * 40f;

            transform.DOKill(true);

            transform.rotation = Quaternion.LookRotation(fixedVel);
            transform.DOPunchRotation(Vector3.right * force, Random.Range(0.8f, 1f), 10, 1);

            ParticleManager.PlayEffect("TreeRustle", transform.position + transform.up * 2);
            AudioManager.PlayEvent("amb_tree_rustle", transform.position);

            if (lander != null)
            {
                lander.PlayEffectBodyFlash(0.1f);
            }

            controller.DoHapticPulsateShort(0.15f);
        }
    }
}
