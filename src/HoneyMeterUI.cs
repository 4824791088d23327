/*
 * Each frame sets the fill material's _Filled from the clamped slider value, so a value of 1 gives
 * 1 and a value of 0 gives 0.75.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class HoneyMeterUI : MonoBehaviour
{
    public Slider MeterSlider;
    public Image MeterFill;

    Material MeterMaterial;

    private void Start()
    {
        MeterMaterial = MeterFill.material;
    }

    private void Update()
    {
        MeterMaterial.SetFloat("_Filled", 1.0f - (Mathf.Clamp01(1.0f - MeterSlider.value) * 0.25f));
    }
}
