using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// A hint floating above the craft with its text turned to the player's head. It buzzes the
/// controller when shown and removes itself once the craft is gone; TutorialManager takes it down
/// when its step ends.
/// </summary>
public class TutorialTooltip : MonoBehaviour
{
    public Vector3 Offset = new Vector3(0f, 3f, 0f);

    Transform target;
    bool configured;

    /// <summary>
    /// term is a localization term, e.g. "TAXI/TRIGGER_START_FLY". input may be null.
    /// </summary>
    public void Configure(Transform target, PlayerControllerInput input, string term)
    {
        this.target = target;
        configured = true;

        // Like the LOC popups: a Localize child takes the term, else a plain text gets the string.
        var localize = GetComponentInChildren<Localize>();
        if (localize != null)
        {
            localize.SetTerm(term, "NormalFont");
        }
        else
        {
            var text = GetComponentInChildren<TMP_Text>();
            if (text != null)
            {
                text.text = LOC.Get(term);
            }
        }

        if (input != null)
        {
            input.DoHapticPulsateShort(0.5f);
        }

        Follow();
    }

    void LateUpdate()
    {
        if (!configured)
        {
            return;
        }

        if (target == null)
        {
            Destroy(gameObject);
            configured = false;
            return;
        }

        Follow();
    }

    void Follow()
    {
        transform.position = target.position + Offset;

        // Points away from the head so the text reads the right way round, as the ring labels do.
        if (Player.Instance != null && Player.Instance.head != null)
        {
            Vector3 dir = (transform.position - Player.Instance.head.position).SafeNormalize();
            if (!dir.IsZeroEpsilon())
            {
                transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }
    }
}
