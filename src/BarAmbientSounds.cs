/*
 * Starts bar chatter and drink ambience at Start, both attached to this object's transform.
 */
using UnityEngine;

public class BarAmbientSounds : MonoBehaviour
{
    void Start()
    {
        AudioSource sfxChatter = AudioManager.PlayEventAttachTransform("amb_bar_chatter", this.transform);
        AudioSource sfxDrink = AudioManager.PlayEventAttachTransform("amb_bar_drinks", this.transform);
    }	
}
