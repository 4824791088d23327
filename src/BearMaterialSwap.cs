/*
 * Picks one material at random by weight on start and assigns it to the renderer.
 */
using UnityEngine;

[System.Serializable]
public class MaterialWeights
{
    public float Weight;
    public Material MaterialSwap;
}
public class BearMaterialSwap : MonoBehaviour
{
    public MaterialWeights[] Materials;

    private void Start()
    {
        Renderer r = GetComponent<Renderer>();
        var random = new RandomWeightedHelper<Material>();
        foreach (var mat in Materials)
        {
            random.Add(mat.MaterialSwap, mat.Weight);
        }
        var newMat = random.GetRandom();
        // Assigning sharedMaterial avoids creating a per-instance material copy.
        r.sharedMaterial = newMat;
    }
}
