/*
 * Sets the global shader LOD limit from GameSettings at Start; editing DebugMaximumLOD in the
 * inspector overrides it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderLODHelper : MonoBehaviour
{
    [Range(0, 1000)]
    public int DebugMaximumLOD;

    void Start()
    {
        Shader.globalMaximumLOD = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionMaximumShaderLOD;
    }

    void OnValidate()
    {
        Shader.globalMaximumLOD = DebugMaximumLOD;
    }
}
