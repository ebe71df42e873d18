/*
 * Camera blur that points the camera at a downsampled temporary texture before culling, then after
 * rendering blurs that texture to the screen or into the UI material's background texture.
 * OnPreCull must run before OnPostRender each frame, since the second uses and releases the
 * texture the first takes.
 */
using UnityEngine;
namespace SuperBlur
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Effects/Super Blur Fast", -1)]
    public class SuperBlurFast : SuperBlurBase
    {
        Camera m_Camera;
        RenderTexture rt;
        void OnEnable()
        {
            m_Camera = GetComponent<Camera>();
        }
        void OnPreCull()
        {
            if (blurMaterial == null || UIMaterial == null)
            {
                return;
            }
            // Size comes from Screen, not a source image: with downsample 2, a height of 1080
            // gives 270.
            int w = Screen.width >> downsample;
            int h = Screen.height >> downsample;
            rt = RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.Default);
            // Targeting rt makes the camera render at the reduced size.
            m_Camera.targetTexture = rt;
        }
        void OnPostRender()
        {
            if (blurMaterial == null || UIMaterial == null)
            {
                return;
            }
            // Cleared before any blit so the camera renders normally again next frame.
            m_Camera.targetTexture = null;
            if (renderMode == RenderMode.Screen)
            {
                Blur(rt, null);
            }
            else if (renderMode == RenderMode.UI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
                // Draws the blurred texture to the screen through pass 0 of blurMaterial.
                Graphics.Blit(rt, null, blurMaterial, 0);
            }
            else if (renderMode == RenderMode.OnlyUI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
            }
            RenderTexture.ReleaseTemporary(rt);
        }
    }
}
