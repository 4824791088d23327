/*
 * Fades the lane lines and arrow particles in when play (Game or GameHard) begins, and out when it
 * ends. OnEnable records the authored line tint and particle start color, then hides both. The
 * state handler tweens to zero alpha over 1 s on leaving play and back to the recorded colors over
 * 45 s on entering it.
 */
using UnityEngine;
using DG.Tweening;

public class TrafficLaneBlender : MonoBehaviour
{
    public Renderer lines;
    public ParticleSystem arrowsPfx;

    /// <summary>
    /// These hold the authored colors captured before hiding and serve as the fade-in targets.
    /// </summary>
    Color linesColor;
    ParticleSystem.MinMaxGradient pfxColor;

    public void OnEnable()
    {
        // Renderer.material returns this renderer's own material instance, so the tint change
        // affects only these lines.
        var mat = lines.material;
        this.linesColor = mat.GetColor("_TintColor");
        mat.SetColor("_TintColor", linesColor.WithAlpha(0.0f));

        var emission = arrowsPfx.emission;
        emission.enabled = false;

        var main = arrowsPfx.main;
        this.pfxColor = main.startColor;
        main.startColor = new Color(0, 0, 0, 0);

        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;
    }

    public void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        if (oldState == GameState.Game || oldState == GameState.GameHard)
        {
            lines.material.DOFade(0f, "_TintColor", 1);
            var emission = arrowsPfx.emission;
            emission.enabled = false;

            var main = arrowsPfx.main;
            // Each step replaces the start color with a single-color MinMaxGradient, and the
            // getter reads only .color.
            DOTween.To(() => main.startColor.color,
                x => main.startColor = new ParticleSystem.MinMaxGradient(x), new Color(0, 0, 0, 0), 1);
        }
        
        // This check follows the leaving branch, so a switch between Game and GameHard starts a
        // fade-out and then a fade-in on the same targets.
        if (newState == GameState.Game || newState == GameState.GameHard)
        {
            float fadeTime = 45;
            lines.material.DOFade(linesColor.a, "_TintColor", fadeTime);
            var emission = arrowsPfx.emission;
            emission.enabled = true;

            var main = arrowsPfx.main;
            DOTween.To(() => main.startColor.color,
                x => main.startColor = new ParticleSystem.MinMaxGradient(x), pfxColor.color, fadeTime);
        }
    }
    
}
