/*
 * Before a camera renders, fills that camera's command buffer, which runs after everything else.
 * The buffer clears the target to blue and draws every CustomRendererMesh in the scene with its
 * mesh, material and world matrix. Buffers are created per camera on first use and kept in
 * commandBuffers. OnDisable detaches and releases them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CustomRendererCamera : MonoBehaviour
{
    public RenderTexture renderTarget;
    public Dictionary<Camera, CommandBuffer> commandBuffers;

    public void OnEnable()
    {
        // The map is rebuilt on each enable; command buffers added to cameras are removed in OnDisable.
        commandBuffers = new Dictionary<Camera, CommandBuffer>();
    }

    public void OnDisable()
    {
        foreach (KeyValuePair<Camera, CommandBuffer> entry in commandBuffers)
        {
            if (entry.Key != null)
                entry.Key.RemoveCommandBuffer(CameraEvent.AfterEverything, entry.Value);
            entry.Value.Release();
        }
        commandBuffers.Clear();
    }

    public void OnPreRender ()
    {
        Debug.LogFormat("OnPreRender");

        Camera cam = Camera.current;
        CommandBuffer cmdBuf = null;
        // Create command buffer for this camera if we don't have one yet
        if (!commandBuffers.TryGetValue(cam, out cmdBuf))
        {
            cmdBuf = new CommandBuffer();
            commandBuffers.Add(cam, cmdBuf);
            cam.AddCommandBuffer(CameraEvent.AfterEverything, cmdBuf);
        }

        // Scans the whole scene each render, so added or removed meshes are picked up immediately.
        CustomRendererMesh[] customRenderers = FindObjectsOfType<CustomRendererMesh>();

        // Clearing first makes each frame record only the current meshes, instead of appending to
        // the previous frame's commands.
        cmdBuf.Clear();
        cmdBuf.ClearRenderTarget(true, true, Color.blue, 0);

        foreach(CustomRendererMesh custom in customRenderers)
        {
            Mesh m = custom.mesh;
            Matrix4x4 mt = custom.transform.localToWorldMatrix;
            Material mm = custom.meshMaterial;
            cmdBuf.DrawMesh(m, mt, mm);
        }
    }
}
