/*
 * Walls that block and show only outside active play, and that feed the lander's position to their
 * material each frame. A state change switches the renderer and every child collider together. It
 * scales the walls by 1.75 for BulletHell and restores the original scale for any other state.
 * LateUpdate writes the first tracked Lander's world position to the material's _LanderPosition
 * property.
 */
using UnityEngine;
using DG.Tweening;

public class PreGameWalls : MonoBehaviour
{
    Collider[] ChildColliders;
    Renderer SelfRenderer;
    Material SelfMaterial;

    private Vector3 originalScale;

    private void OnEnable()
    {
        originalScale = transform.localScale;
        // Includes inactive children, so colliders on disabled objects are toggled too.
        ChildColliders = GetComponentsInChildren<Collider>(true);
        SelfRenderer = GetComponent<Renderer>();
        // Renderer.material returns this renderer's own material instance, so the property set
        // below affects only this wall.
        SelfMaterial = SelfRenderer.material;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;
    }

    private void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        // The walls are on in every state except the four play-related ones listed.
        bool enabled = (newState != GameState.Game &&
                       newState != GameState.Finish &&
                       newState != GameState.BulletHell &&
                       newState != GameState.GameHard);

        SetActiveColliders(enabled);
        SelfRenderer.enabled = enabled;

        float scaleMul = newState == GameState.BulletHell ? 1.75f : 1f;
        // Scale is recomputed from the original each time, so repeated changes never compound.
        transform.localScale = originalScale * scaleMul;
    }

    void SetActiveColliders(bool enabled)
    {
        for(int i = 0; i < ChildColliders.Length; ++i)
        {
            Collider col = ChildColliders[i];
            col.enabled = enabled;
        }
    }

    void LateUpdate()
    {
        const string kPropertyName = "_LanderPosition";
        var instances = TypedObjectTracking<Lander>.Instances;
        // With no lander there is nothing to pass on, and the material keeps its last value.
        if (instances.Count <= 0)
            return;

        var lander = instances[0];
        Vector3 landerPos = lander.transform.position;
        Vector4 vlanderPos = landerPos;
        SelfMaterial.SetVector(kPropertyName, vlanderPos);
    }
}
