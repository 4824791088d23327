/*
 * Shows a row of pickup slots with empty and filled icons and an "n/m" counter, and destroys
 * itself when a mission is aborted or completed by dropoff. OnEnable subscribes to events and
 * resets to zero slots. SetSlotsCount then lays out the slots centred on their parent, and each
 * AddPoint fills the next slot with a pop-in tween. Both update the counter text. DoFollowPlayer
 * keeps the UI just under the first tracked Lander, turned toward the player's head.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Hexagon
{
    public Image Slot;
    public Image Icon;
}

public class PickupUI : MonoBehaviour
{
    public Transform iconsEmpty;
    public Transform iconsFull;
    public TextMeshPro CountText;

    int countMax;
    int countFull;
    string countString;

    public void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += this.OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += this.OnDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += this.OnGameStateChanged;

        // Every enable starts from an empty display; SetSlotsCount(0) hides all icons.
        countMax = 0;
        countFull = 0;
        countString = "0/0";
        SetSlotsCount(0);
    }
    
    public void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= this.OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= this.OnDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= this.OnGameStateChanged;
    }
    
    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
    }

    public void OnAbort(Lander lander, DropoffZone from, DropoffZone to)
    {
        Destroy(gameObject);
    }
    
    public void OnDropoff(Lander lander, DropoffZone from, DropoffZone to)
    {
        Destroy(gameObject);
    }

    public bool AddPoint()
    {
        // Post-increment: iconFull is the index of the slot being filled.
        var iconFull = countFull++;
        // The child-count guards mean calls beyond the available icons still raise the count but
        // change no visuals; countFull is not capped at countMax, and the method always returns
        // true.
        if (iconsEmpty != null && iconFull < iconsEmpty.childCount)
        {
            iconsEmpty.GetChild(iconFull).gameObject.SetActive(false);
        }
        if (iconsFull != null && iconFull < iconsFull.childCount)
        {
            var xform = iconsFull.GetChild(iconFull);
            xform.gameObject.SetActive(true);
            // Starts at a tiny nonzero scale and pops to 1 over 0.3 s, with the OutBack ease
            // overshooting at strength 2.
            xform.transform.localScale = Vector3.one * 0.0001f;
            xform.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack, 2.0f);
        }
        
        UpdateCountText();
        return true;
    }

    float GetOffsetForIndex(int total, int index)
    {
        float hexagonWidth = 2.5f;
        float totalWidth = total * hexagonWidth;

        // Centres the row on zero: with total 3 and width 2.5, start = −3.75 + 1.25 = −2.5, giving
        // offsets −2.5, 0 and 2.5.
        float start = total * hexagonWidth * -0.5f + hexagonWidth * 0.5f;

        return start + index * hexagonWidth;
    }

    public void SetSlotsCount(int count)
    {
        countMax = count;
        countFull = 0;
        
        // All icons are hidden first, so slots left from an earlier, larger count do not linger.
        for (int i = 0; i < iconsEmpty.childCount; ++i)
        {
            iconsEmpty.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < iconsFull.childCount; ++i)
        {
            iconsFull.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < count; ++i)
        {
            var offset = Vector3.right * GetOffsetForIndex(count, i);

            if (i < iconsEmpty.childCount)
            {
                iconsEmpty.GetChild(i).localPosition = offset;
                iconsEmpty.GetChild(i).gameObject.SetActive(true);
            }
            if (i < iconsFull.childCount)
            {
                // Filled icons are moved into place but stay hidden until AddPoint turns them on.
                iconsFull.GetChild(i).localPosition = offset;
            }
        }
        
        UpdateCountText();
    }

    IEnumerator DoFollowPlayer()
    {
        // Needs at least one tracked Lander and a Player head, both fetched once when the
        // coroutine starts.
        Lander lander = TypedObjectTracking<Lander>.Instances[0];
        Transform player = Player.Instance.head.transform;
        while (true)
        {
            yield return null;
            
            // Somewhere floaty, follow player
            Vector3 dir = (player.position - transform.position).normalized;
            Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
            transform.rotation = rot;

            // Snaps to 2.25 units below the lander every frame after turning to face the player.
            Vector3 targetPos = lander.transform.position + Vector3.down * 2.25f;
            transform.position = targetPos; // Snap
        }
    }

    /// <summary>
    /// Digit lookup for the counter; counts must stay within 0–9, because a count of 10 or more
    /// indexes past this string and throws.
    /// </summary>
    static readonly string integers = "0123456789";

    void UpdateCountText()
    {
        countString.ReplaceAtRaw(0, integers[countFull]);
        countString.ReplaceAtRaw(2, integers[countMax]);

        if (CountText != null)
        {
            CountText.text = countString;
        }
    }
}
