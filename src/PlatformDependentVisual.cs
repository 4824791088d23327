/*
 * Runs on enable, including in the editor. It activates every Visual whose QualityLevel equals a
 * fixed level of 1 and deactivates the others. The last matching entry becomes CurrentVisual.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformVisual
{
    public GameObject Visual;
    public int QualityLevel;
}

[ExecuteInEditMode]
public class PlatformDependentVisual : MonoBehaviour
{
    [NonSerialized]
    public GameObject CurrentVisual;
    public PlatformVisual[] Visuals;

    void OnEnable ()
    {
        int quality = 1;
        int QL = quality;

        for (int i = 0; i < this.Visuals.Length; i++)
        {
            PlatformVisual desc = this.Visuals[i];
            bool active = desc.QualityLevel == QL;
            // SetActive is called only when the state actually differs.
            if (desc.Visual.activeSelf != active)
            {
                desc.Visual.SetActive(active);
            }

            if (active)
            {
                this.CurrentVisual = desc.Visual;
            }
        }
    }
}
