/*
 * Curves TextMeshPro text by moving each vertex along local z, based on where its x position falls
 * around a circle of circumference 2π·Radius·Size. TMP's own rendering is turned off; ReRender
 * switches it on just long enough to regenerate the mesh, bends each sub-mesh's vertices and
 * uploads them with UpdateGeometry. It runs in the editor too: Update re-renders only when TMP
 * reports changed properties, and OnValidate re-renders on inspector edits.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Will render a curved text
/// </summary>
[ExecuteInEditMode]
public class TextMeshCurved : MonoBehaviour {

    public Vector3 CurveDirection; // in which axis the text will curve, this normalized
    public Vector3 OffsetDirection; // axis in which the letters will be positioned off off the radius circle

    [Range(0,360f)]
    public float WrapAngle;

    [Range(0.01f,360f)]
    public float Size;
    [Range(-2f,2f)]
    public float LineHeight;

    [Range(0.01f,360f)]
    public float Radius;

    TMP_Text TextMesh;
    RectTransform SelfRectTransform; // text mesh rectTransform
    private int TouchedVertIndex;
    private int[] TouchedVert = new int[256];
    void Start () {
        TextMesh = GetComponent<TMP_Text>();
        SelfRectTransform = GetComponent<RectTransform>();

        // With rendering off, TMP does not push its flat geometry over the curved mesh on its own
        // updates.
        TextMesh.renderMode = TextRenderFlags.DontRender;
    }
	
	// Update is called once per frame
	void Update () {
        // In edit mode Start may not have run, for example after a script reload, so the cached
        // components are fetched here.
        if (TextMesh == null || SelfRectTransform == null)
        {
            Start();
        }
        if (!TextMesh.havePropertiesChanged)
        {
            return;
        }
        ReRender();
    }

    void OnValidate()
    {
        if (TextMesh == null || SelfRectTransform == null)
        {
            Start();
        }
        ReRender();
    }

    bool VertTouched(int vertIndex)
    {
        for(int i = 0 ; i < TouchedVertIndex;++i)
        {
            if(TouchedVert[i] == vertIndex)
            {
                return true;
            }
        }
        return false;
    }

    public void ReRender()
    {
        if (TextMesh == null || SelfRectTransform == null)
        {
            Start();
        }

        
        // force update the text mesh
        try
        {
            // Rendering is switched on only around the forced update and then off again. Any
            // exception is swallowed, so the existing textInfo is curved as it is.
            TextMesh.renderMode = TextRenderFlags.Render;
            TextMesh.ForceMeshUpdate();
            TextMesh.renderMode = TextRenderFlags.DontRender;
        }
        catch(System.Exception)
        {
        }
        TouchedVertIndex = 0;
        TMP_TextInfo textInfo = TextMesh.textInfo;
        TMP_CharacterInfo[] charInfo = textInfo.characterInfo;
        int characterCount = textInfo.characterCount;

        TMP_MeshInfo[] meshInfos = textInfo.meshInfo;
        for (int i = 0; i < meshInfos.Length; ++i)
        {
            TMP_MeshInfo meshInfo = meshInfos[i];
            Mesh mesh = meshInfo.mesh;
            if (mesh == null)
            {
                continue;
            }

            // The touched list is reset for each sub-mesh because vertex indices are local to each
            // mesh.
            TouchedVertIndex = 0;
            Vector3[] verts = mesh.vertices;
            Bounds meshBound = mesh.bounds;
            float half_x = meshBound.extents.x;
            float half_y = meshBound.extents.y;
            // len is the circle's circumference, so x/len is the fraction of a full turn. With
            // Radius 1 and Size 1, len ≈ 6.283, and x = 1.571 gives 0.25, a -90° rotation of
            // CurveDirection about z.
            float len = 2f * Mathf.PI * Radius *Size;// our text has unity scale of 1
            for (int char_i = 0; char_i < characterCount; ++char_i)
            {
                TMP_CharacterInfo curChar = charInfo[char_i];
                // Only characters drawn with this sub-mesh's material have vertices in this mesh.
                if (curChar.materialReferenceIndex != i)
                {
                    continue;
                }
                
                int vertInx = curChar.vertexIndex;
                
                for (int i_vert = 0; i_vert < 4; ++i_vert)
                {
                    // Each vertex index is moved at most once per sub-mesh, even if the loop
                    // reaches it again.
                    if(VertTouched(vertInx+i_vert))
                    {
                        continue;
                    }
                    if(TouchedVertIndex >= TouchedVert.Length)
                    {
                        // The buffer doubles when full, so text with more than 64 characters (256
                        // vertices) is still handled.
                        System.Array.Resize(ref TouchedVert, TouchedVert.Length * 2);
                    }
                    TouchedVert[TouchedVertIndex] = vertInx+i_vert;
                    ++TouchedVertIndex;
                    Vector3 vert = verts[vertInx + i_vert];
                    float x = vert.x;
                    float y = vert.y;
                    float yAngle = (x) / len; // x cal cause text is center aligned
                    Vector3 dir = Quaternion.Euler(0f, 0f, -yAngle*360f) * CurveDirection;
                    Vector3 offset = Radius*Size*  dir+
                        dir*(y)*LineHeight;
                    // For example, with CurveDirection (0,1,0), LineHeight 0 and a vertex at x 0,
                    // y 0, the offset is (0, Radius·Size, 0), so offsetY is Radius·Size and the
                    // new z is 0.
                    float offsetY = Mathf.Abs(y - offset.y);
                    
                 
                    Vector3 newVert = new Vector3(x , y ,-offsetY+Radius*Size);

                    verts[vertInx + i_vert] = newVert;
                }

            }
            mesh.vertices = verts;
            // The edited vertices are handed back to TMP for material slot i, because TMP's own
            // rendering is disabled.
            TextMesh.UpdateGeometry(mesh, i);
        }
    }

}
