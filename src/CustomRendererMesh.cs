/*
 * Mesh and material that CustomRendererCamera draws at this object's transform.
 */
using UnityEngine;

public class CustomRendererMesh : MonoBehaviour
{
    public Mesh mesh;
    public Material meshMaterial;

}
