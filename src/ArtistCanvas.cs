using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class ArtistCanvas : MonoBehaviour 
{
    public LayerMask PassengerMask; // The layer mask used to determine if its colliding with something the canvas should end up red

    public LayerMask SelfMask; // The layer mask used to target itself for raycasting so it knows how to offset the stamp

    public Renderer CanvasRenderer; // The renderer to re-apply the canvas to, sometimes this is off due to being in a prefab

    public Texture2D DefaultTexture; // The texture used to show its not been occupied

    public bool WrittenTo = false; // Whether its already been written to

    private RenderTexture Canvas; // The baked canvas texture for fast draw

    private void OnEnable()
    {
        // Reset the canvas if we enable the object again.
        if (Canvas == null)
            Canvas = new RenderTexture(256, 256, 32);
        CanvasRenderer.material.SetTexture("_MainTex", Canvas);
        Graphics.Blit(DefaultTexture, Canvas);
        WrittenTo = false;
    }

    #region Private Methods

    /// <summary>
    /// Used to draw a stamp on at the at the position while offsetting from 0,0 to either be centered or lower left
    /// </summary>
    /// <param name="x">The x coord relative to a 0-256 texture size</param>
    /// <param name="y">The y coord relative to a 0-256 texture size</param>
    /// <param name="stamp">The pre sampled texture of the stamp to place on the canvas</param>
    private void DrawStampAt(float x, float y, Texture2D stamp)
    {
        RenderTexture.active = this.Canvas;
        GL.PushMatrix();
        // The pixel matrix maps 0 to 256 in both axes with the origin at the top-left, so the
        // stamp size is given in canvas pixels. It assumes the canvas stays 256 square.
        GL.LoadPixelMatrix(0, 256, 256, 0);

        Graphics.DrawTexture(new Rect(
          x - stamp.width / 2,   // Center
          this.Canvas.height - y - stamp.height /2, // Inverted Y since Texture2D UVs are flipped
          stamp.width,
          stamp.height),
          stamp);

        GL.PopMatrix();
        RenderTexture.active = null;
    }
    #endregion

    #region Events

    /// <summary>
    /// Used when the canvas hits something, it checks if it is hitting a passenger artist, and raycasts to paint its stamp
    /// </summary>
	void OnCollisionStay (Collision collision)
    {
        Collider collider = collision.collider;

        if (!collider.gameObject.IsInLayerMask((int)PassengerMask))
            return;

        // Get the component for the Passenger
        BearPassengerArtist artist = collider.GetComponent<BearPassengerArtist>();

        if (artist == null)
            return;

        // Get the stamp texture from the passenger
        Texture2D stamp = artist.StampTexture;

        foreach (ContactPoint contact in collision.contacts)
        {
            RaycastHit hit;
            // The ray starts one normal length behind the contact and runs along the normal, so it
            // can cross the canvas surface. textureCoord is only filled in when the hit collider
            // is a MeshCollider.
            bool didHit = Physics.Raycast(contact.point - contact.normal, contact.normal, out hit, 2f, SelfMask, QueryTriggerInteraction.Collide);

            if (!didHit) continue;

            // This is sampling the coord of the hit using SelfMask or the canvas object however it outputs between 0 - 1
            Vector2 uv = hit.textureCoord;

            // Now draw where the hit happened for the stamp texture
            DrawStampAt ( uv.x * this.Canvas.width, uv.y * this.Canvas.height, stamp);
        }

        // WrittenTo is set whenever a passenger artist touches the canvas, even if no ray hit it
        // and nothing was drawn.
        WrittenTo = true;
	}

    #endregion
}
