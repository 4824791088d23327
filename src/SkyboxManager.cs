/*
 * Switches the scene's render environment between preset SkyboxSettings entries.
 * ConfigureSceneWithSetting copies fog, ambient and reflection values into RenderSettings. It then
 * swaps the skybox, either at once or through a one-second DOTween blend on SkyboxLerpMaterial,
 * and toggles the per-setting object lists. The previous setting is kept in LastSetting, so the
 * next blend knows whether the outgoing sky needs its double-texture flag.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Rendering;
using UnityEngine.PostProcessing;

[System.Serializable]
// Every skybox has different settings
public class SkyboxSettings
{
    public string Name;

    public bool Fog;
    public FogMode FogMode;
    public Color FogColor;
    [Range(0.0f, 1.0f)]
    public float Density;

    public Material SkyboxMaterial;
    public UnityEngine.Rendering.AmbientMode Ambient;
    [Range(0.0f, 2.0f)]
    public float AmbientIntensity;
    public Color SkyColor;
    public Color EquatorColor;
    public Color GroundColor;

    public UnityEngine.Rendering.DefaultReflectionMode ReflectionSource;
    [Range(0.0f, 1.0f)]
    public float EnvironmentReflectionIntensityMultiplier;
    [Range(1, 10)]
    public int EnvironmentReflectionBounces = 1;

    // Lighting settings
    public LightType type;
    public Color color;
    public LightmapBakeType lightmappingMode;
    public float intensity;
    public float indirectMultiplier;

    public LightShadows shadowType;
    public float realtimeStrength;
    public LightShadowResolution shadowResolution;
    [Range(0.0f, 2.0f)]
    public float bias;
    [Range(0.0f, 2.0f)]
    public float normalBias;
    [Range(0.0f, 2.0f)]
    public float nearPlane;
    public LightRenderMode renderMode;
    public LayerMask cullingMask;

    /// <summary>
    /// When set, the matching DOUBLE_TEX keyword and _DoubleTex float are turned on in the blend
    /// material for this sky.
    /// </summary>
    public bool ColorSpaceDoubleSkybox;

    public PostProcessingProfile PostProcessingConfiguration;

    /// <summary>
    /// Applied after the skybox: the disable list runs first, then the enable list, so an object in
    /// both ends up active.
    /// </summary>
    public List<GameObject> DisableWhileInThisSetting;
    public List<GameObject> EnableWhileInThisSetting;
}

public class SkyboxManager : MonoBehaviour
{
    public SkyboxSettings[] Settings;
    public Light AddSettingsFromLightAndCurrentLightingSettings;

    public Light ScenesDirectionalLight;

    void OnEnable()
    {
        // The static handle is reassigned on every enable, so the last enabled manager wins.
        Instance = this;
        if (ScenesDirectionalLight == null) // Try to find in scene
        {
            var lights = FindObjectsOfType<Light>();
            // If several directional lights exist, the last one found is kept.
            foreach (Light light in lights)
            {
                if (light.type == LightType.Directional)
                {
                    ScenesDirectionalLight = light;
                }
            }
        }
    }

    public static SkyboxManager Instance;

    public Material SkyboxLerpMaterial;

    public SkyboxSettingNames CurrentSetting;
    SkyboxSettings LastSetting;

    public SkyboxSettings GetSetting(SkyboxSettingNames id)
    {
        // Settings must be ordered to match the SkyboxSettingNames values, since the enum is cast
        // straight to an array index.
        return Settings[(int)id];
    }
    public void ConfigureSceneWithSetting(SkyboxSettingNames id, bool doLerp = false)
    {
        var setting = GetSetting(id);
        ConfigureSceneWithSetting(setting, doLerp);
    }
    public void ConfigureSceneWithSetting(SkyboxSettings setting, bool doLerp)
    {
        // Fog setttings
        RenderSettings.fog = setting.Fog;
        RenderSettings.fogMode = setting.FogMode;
        RenderSettings.fogColor = setting.FogColor;
        RenderSettings.fogDensity = setting.Density;

        // Ambient lighting settings
        RenderSettings.ambientMode = setting.Ambient;
        RenderSettings.ambientSkyColor = setting.SkyColor;
        RenderSettings.ambientEquatorColor = setting.EquatorColor;
        RenderSettings.ambientGroundColor = setting.GroundColor;
        RenderSettings.reflectionIntensity = setting.EnvironmentReflectionIntensityMultiplier;
        RenderSettings.reflectionBounces = setting.EnvironmentReflectionBounces;
        RenderSettings.ambientIntensity = setting.AmbientIntensity;

        if (doLerp)
        {
            // The blend reads _Tex and _Tint from both materials, so both skybox shaders need
            // those properties.
            Material oldSkybox = RenderSettings.skybox;//default
            Material newSkybox = setting.SkyboxMaterial;

            var oldTexMap = oldSkybox.GetTexture("_Tex");
            var newTexMap = newSkybox.GetTexture("_Tex");

            var oldTint = oldSkybox.GetColor("_Tint");
            var newTint = newSkybox.GetColor("_Tint");

            SkyboxLerpMaterial.SetTexture("_Tex1", oldTexMap);
            SkyboxLerpMaterial.SetTexture("_Tex2", newTexMap);

            SkyboxLerpMaterial.SetColor("_Tint1", oldTint);
            SkyboxLerpMaterial.SetColor("_Tint2", newTint);

            // LastSetting is null before the first configure call; the outgoing sky is then
            // treated as not double.
            if (LastSetting != null && LastSetting.ColorSpaceDoubleSkybox)
                SkyboxLerpMaterial.EnableKeyword("DOUBLE_TEX1_ON");
            else
                SkyboxLerpMaterial.DisableKeyword("DOUBLE_TEX1_ON");

            if (setting.ColorSpaceDoubleSkybox)
                SkyboxLerpMaterial.EnableKeyword("DOUBLE_TEX2_ON");
            else
                SkyboxLerpMaterial.DisableKeyword("DOUBLE_TEX2_ON");


            SkyboxLerpMaterial.SetFloat("_DoubleTex1", (LastSetting != null && LastSetting.ColorSpaceDoubleSkybox) ? 1.0f : 0.0f);
            SkyboxLerpMaterial.SetFloat("_DoubleTex2", (setting.ColorSpaceDoubleSkybox) ? 1.0f : 0.0f);

            // _Lerp starts at 0 (old sky) and DOFloat tweens it to 1 over one second, after which
            // the plain new material replaces the blend material.
            SkyboxLerpMaterial.SetFloat("_Lerp", 0.0f);

            SkyboxLerpMaterial.DOFloat(1.0f, "_Lerp", 1.0f).OnComplete(() => RenderSettings.skybox = newSkybox);
            // Assigned after the tween is set up, so the blend material is shown from this frame
            // until OnComplete.
            RenderSettings.skybox = SkyboxLerpMaterial;
        }
        else
        {
            RenderSettings.skybox = setting.SkyboxMaterial;
        }


        foreach (GameObject g in setting.DisableWhileInThisSetting)
        {
            g.SetActive(false);
        }
        foreach (GameObject g in setting.EnableWhileInThisSetting)
        {
            g.SetActive(true);
        }

        // Recorded last, so the next blend reads this setting's ColorSpaceDoubleSkybox for the
        // outgoing side.
        LastSetting = setting;
    }
}
