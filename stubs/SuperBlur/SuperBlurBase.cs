// Stand-in for the SuperBlur asset's image-effect base class (a renderer effect): it keeps its
// settings and draws nothing; Blur copies the source through Graphics.Blit.
using UnityEngine;

namespace SuperBlur
{
	public static class Uniforms
	{
		public static readonly int _BackgroundTexture = 0;
	}

	public class SuperBlurBase : MonoBehaviour
	{
		public RenderMode renderMode = RenderMode.Screen;
		public BlurKernelSize kernelSize = BlurKernelSize.Small;
		public float interpolation = 1f;
		public int downsample = 1;
		public int iterations = 1;
		public Material blurMaterial;
		public Material UIMaterial;

		protected void Blur(RenderTexture source, RenderTexture destination)
		{
			Graphics.Blit(source, destination);
		}
	}
}
