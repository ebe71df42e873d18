// Stand-in for the Unity engine API: cameras, textures, materials, renderers, particles and animators; they keep what is set and draw nothing.
namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4 }
	public enum RenderTextureFormat { Default = 7 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		/// <summary>
		/// Any non-empty data gives true and nothing is decoded. Unity decodes the image, gives
		/// false on bytes it cannot read, and updates width and height.
		/// </summary>
		public bool LoadImage(byte[] data) => data != null && data.Length > 0;
	}

	public class RenderTexture : Texture
	{
		public RenderTextureFormat format { get; set; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
			new RenderTexture { width = width, height = height, format = format };
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Material : Object
	{
		public Vector2 mainTextureOffset { get; set; }
		public void SetTexture(int nameID, Texture value) { }
		public void SetTextureOffset(string name, Vector2 value) { }
		public void SetTextureScale(string name, Vector2 value) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}

	// An orthographic camera looking down -z with no rotation.
	public class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		public float orthographicSize { get; set; } = 1;

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = orthographicSize / (Screen.height * 0.5f);
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width * 0.5f) * unit, p.y + (position.y - Screen.height * 0.5f) * unit, p.z + position.z);
		}
	}

	public class Renderer : Component
	{
		Material m;
		public Material material { get => m ??= new Material(); set => m = value; }
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5;
		public void Clear() { }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public float startSize { get; set; } = 1;
		public float startRotation { get; set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		// Unity leaves a simulated system paused.
		public void Simulate(float t, bool withChildren, bool restart) { isPlaying = false; }
	}

	// Nothing is animated, so the state played last reads as already at its end.
	public class Animator : Behaviour
	{
		string state;
		public void Play(string stateName) { state = stateName; }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = state, normalizedTime = 1f };
	}

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime;
		public bool IsName(string stateName) => stateName == name;
	}
}
