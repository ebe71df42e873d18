/*
 * Camera image effect that blurs the rendered frame at reduced resolution, then, by render mode,
 * writes the blur to the destination or stores it as the UI material's background texture.
 */
using UnityEngine;
namespace SuperBlur
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Effects/Super Blur", -1)]
    public class SuperBlur : SuperBlurBase
    {
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (blurMaterial == null || UIMaterial == null)
            {
                return;
            }
            // Each downsample step halves the size: a 1920 wide source at downsample 1 gives 960.
            int w = source.width >> downsample;
            int h = source.height >> downsample;
            RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, source.format);
            Graphics.Blit(source, rt);
            if (renderMode == RenderMode.Screen)
            {   
                Blur(rt, destination);
            }
            else if (renderMode == RenderMode.UI)
            {
                Blur(rt, rt);
                // UI mode keeps the blurred copy for the UI material and passes the unblurred
                // frame on to destination.
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
                Graphics.Blit(source, destination);
            }
            else if (renderMode == RenderMode.OnlyUI)
            {
                // OnlyUI fills only the UI background texture and never writes destination.
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
            }
            // The temporary texture is returned each frame, so a new one is taken on the next
            // call.
            RenderTexture.ReleaseTemporary(rt);
        }
    }
}
