/*
 * Shows a view through a portal by moving the exterior camera each late update to where the
 * interior camera would be if the interior frame sat on the exterior frame. The view is drawn into
 * a screen-sized HDR render texture shown on the exterior renderer's material. The texture is
 * rebuilt when the screen size changes and released on destroy.
 */
using UnityEngine;

public class CameraPortal : MonoBehaviour
{
    [SerializeField]
    private Camera interiorCamera, exteriorCamera;
    [SerializeField]
    private Transform interior, exterior;

    [SerializeField]
    private Renderer exteriorRenderer;

    private RenderTexture renderTexture;

    void LateUpdate()
    {
        RegenerateRenderTextureIfNeeded();

        // Interior-world to interior-local, then local to exterior-world: a point at the
        // interior's origin lands at the exterior's origin.
        var matrix = exterior.localToWorldMatrix * interior.worldToLocalMatrix;

        exteriorCamera.transform.position = matrix.MultiplyPoint(interiorCamera.transform.position);
        exteriorCamera.transform.rotation = matrix.rotation * interiorCamera.transform.rotation;
        exteriorCamera.fieldOfView = interiorCamera.fieldOfView;
    }

    void RegenerateRenderTextureIfNeeded ()
    {
        // The first call always builds a texture because the field starts null; after that, only a
        // resize rebuilds it.
        if(renderTexture != null && renderTexture.width == Screen.width && renderTexture.height == Screen.height)
        {
            return;
        }

        if (renderTexture != null)
        {
            // Frees the GPU memory of the old texture and the texture itself before replacing it.
            renderTexture.Release();
            Destroy(renderTexture);
        }

        renderTexture = new RenderTexture(Screen.width, Screen.height, 24, UnityEngine.Experimental.Rendering.DefaultFormat.HDR);
        // Both the camera target and the material must point at the new texture, or the portal
        // would show the freed one.
        exteriorCamera.targetTexture = renderTexture;
        exteriorRenderer.material.SetTexture("_MainTex", renderTexture);
    }

    void OnDestroy()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }
}
