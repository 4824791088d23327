// Attract mode (F1) and the skybox presets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class AttractSkyTests : WorldSceneTest
{
    [Fact]
    public void F1AttractFliesItsCameraBetweenRaisedDropZonesAndLeavingUndoesIt()
    {
        Support();
        Level2(10);
        // The callback builds the attract camera as a child of the manager's object, 10 up and 30
        // back, so GetComponentInChildren with true finds it even while it is inactive.
        var attract = Add<AttractModeManager>(Go("Attract", null, Vector3.zero), a => Go("AttractCamera", a.transform, new Vector3(0, 10, -30), typeof(Camera)));
        var cam = attract.GetComponentInChildren<Camera>(true);
        // Before F1 the camera is off; the test later requires F1 to turn it on and F5 to turn it
        // off again.
        Assert.False(cam.gameObject.activeSelf);
        StepUntil(() => GameObject.Find("ConsoleCommandListener") != null);
        EngineHost.Step(6);

        Input.StandInPress(KeyCode.F1);
        Seconds(0.1f);
        Assert.Equal(GameState.Attract, GameStateManager.Instance.gameState);
        Assert.True(cam.gameObject.activeSelf);
        // First wait for all 12 drop-off zones to exist, then for the camera to come within 8.5
        // units of a point 7.5 above any zone; e.g. a zone at (0, 0, 40) gives the point (0, 7.5,
        // 40).
        StepUntil(() => Object.FindObjectsOfType<DropoffZone>().Length == 12);
        StepUntil(() => Object.FindObjectsOfType<DropoffZone>().Any(z => Vector3.Distance(cam.transform.position, z.transform.position + Vector3.up * 7.5f) < 8.5f));

        // F5 leaves attract for Title; half a second later the camera must be off and no
        // DropoffZone may remain, which is the undoing named in the test.
        Input.StandInPress(KeyCode.F5);
        Seconds(0.5f);
        Assert.Equal(GameState.Title, GameStateManager.Instance.gameState);
        Assert.False(cam.gameObject.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<DropoffZone>());
    }

    /// <summary>
    /// Every number and colour scales with level so that Shows can tell the presets apart: Day (1)
    /// and Summer (0.8) have fog and Night (0.2) does not, and Density is 0.1 for Day and 0.02 for
    /// Night. The texture carries the preset's name, which lets the blend check read which presets
    /// went into the lerp material.
    /// </summary>
    static SkyboxSettings Preset(string name, float level, bool doubleSky, GameObject shown, GameObject hidden)
    {
        var sky = new Material(Shader.Find("Skybox/" + name));
        sky.SetTexture("_Tex", new Texture2D(1, 1) { name = name });
        sky.SetColor("_Tint", Color.white * level);
        return new SkyboxSettings
        {
            Name = name, Fog = level > 0.5f, FogMode = FogMode.Exponential, FogColor = Color.gray * level, Density = level / 10,
            SkyboxMaterial = sky, Ambient = AmbientMode.Trilight, AmbientIntensity = level, SkyColor = Color.blue * level,
            EquatorColor = Color.white * level, GroundColor = Color.green * level, EnvironmentReflectionIntensityMultiplier = level / 2,
            EnvironmentReflectionBounces = 2, ColorSpaceDoubleSkybox = doubleSky,
            EnableWhileInThisSetting = new List<GameObject> { shown }, DisableWhileInThisSetting = new List<GameObject> { hidden },
        };
    }

    [Fact]
    public void SkyboxPresetsFollowTheStatesAndBlendIntoTheNight()
    {
        var sun = Go("Sun", null, Vector3.zero);
        var stars = Go("Stars", null, Vector3.zero);
        var beach = Go("Beach", null, Vector3.zero);
        // The order fixes the indices used below: 0 is Day, 1 is Night, 2 is Summer; each preset
        // shows one object and hides another.
        var sky = Add<SkyboxManager>(Go("Sky", null, Vector3.zero), s =>
        {
            s.SkyboxLerpMaterial = new Material(Shader.Find("Skybox/Lerp"));
            s.Settings = new[] { Preset("Day", 1, true, sun, stars), Preset("Night", 0.2f, false, stars, sun), Preset("Summer", 0.8f, false, beach, stars) };
        });
        Support();
        Level2();
        // Compares seven preset values with RenderSettings as one tuple so a failure shows them
        // all, then checks that the skybox is the preset's own material instance and that its
        // listed objects are on and off.
        void Shows(SkyboxSettings p)
        {
            Assert.Equal((p.Fog, p.FogColor, p.Density, p.Ambient, p.AmbientIntensity, p.EnvironmentReflectionIntensityMultiplier, p.SkyColor),
                (RenderSettings.fog, RenderSettings.fogColor, RenderSettings.fogDensity, RenderSettings.ambientMode, RenderSettings.ambientIntensity, RenderSettings.reflectionIntensity, RenderSettings.ambientSkyColor));
            Assert.Same(p.SkyboxMaterial, RenderSettings.skybox);
            Assert.True(p.EnableWhileInThisSetting[0].activeSelf);
            Assert.False(p.DisableWhileInThisSetting[0].activeSelf);
        }
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        Shows(sky.Settings[0]);

        // Hard mode selects Summer; leaving through Finish to Title returns to Day.
        Enter(GameState.GameHard);
        Shows(sky.Settings[2]);
        Enter(GameState.Finish);
        Enter(GameState.Title);
        Shows(sky.Settings[0]);

        // Passing true blends instead of switching: the lerp material becomes the skybox with
        // Day's texture in _Tex1 and Night's in _Tex2, and only DOUBLE_TEX1_ON is set, matching
        // Day's ColorSpaceDoubleSkybox true and Night's false.
        sky.ConfigureSceneWithSetting(SkyboxSettingNames.Night, true);
        Assert.Same(sky.SkyboxLerpMaterial, RenderSettings.skybox);
        Assert.Equal(new[] { "Day", "Night" }, new[] { "_Tex1", "_Tex2" }.Select(t => sky.SkyboxLerpMaterial.GetTexture(t).name));
        Assert.Equal((true, false), (sky.SkyboxLerpMaterial.IsKeywordEnabled("DOUBLE_TEX1_ON"), sky.SkyboxLerpMaterial.IsKeywordEnabled("DOUBLE_TEX2_ON")));
        // Half a second in, _Lerp must lie between 0.1 and 0.9; 1.1 seconds in, the full Night
        // preset, with its own material, must be in place.
        Seconds(0.5f);
        Assert.InRange(sky.SkyboxLerpMaterial.GetFloat("_Lerp"), 0.1f, 0.9f);
        Seconds(0.6f);
        Shows(sky.Settings[1]);
    }
}
