// Stand-in for Unity 4's rendering and animation (cameras, renderers, materials, textures, sprites, lights, particles, animators, legacy animation, gizmos); the engine's renderer is not available here, so these keep the state the code sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	/// <summary>A camera on a 1280x720 screen: real pinhole (or orthographic) projections from its transform; nothing is drawn.</summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// The near plane is fixed at Unity's default of 0.3, with no nearClipPlane property to
		/// change it.
		/// </summary>
		const float NearClipPlane = 0.3f;
		[SerializeField] RenderTexture m_TargetTexture;
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] float m_Aspect = 1280f / 720f;
		[SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);
		[SerializeField] float m_Depth;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
		}

		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public bool isOrthoGraphic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float aspect { get { return m_Aspect; } set { m_Aspect = value; } }
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }

		/// <summary>Draws nothing: there is no renderer here (a target texture stays blank).</summary>
		public void Render() { }

		Rect PixelRect()
		{
			return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);
		}

		/// <summary>Screen pixels (y up from the bottom); z is the distance along the camera's forward axis.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float nx, ny;
			if (m_Orthographic)
			{
				nx = local.x / (m_OrthographicSize * m_Aspect);
				ny = local.y / m_OrthographicSize;
			}
			else
			{
				float halfHeight = MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
				float z = MathF.Abs(local.z) < 1e-6f ? (local.z < 0 ? -1e-6f : 1e-6f) : local.z;
				nx = local.x / (z * halfHeight * m_Aspect);
				ny = local.y / (z * halfHeight);
			}
			Rect pixels = PixelRect();
			return new Vector3(pixels.x + (nx + 1f) * 0.5f * pixels.width, pixels.y + (ny + 1f) * 0.5f * pixels.height, local.z);
		}

		/// <summary>The ray from the near plane through a screen pixel (parallel to forward when orthographic).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect pixels = PixelRect();
			float nx = (position.x - pixels.x) / pixels.width * 2f - 1f;
			float ny = (position.y - pixels.y) / pixels.height * 2f - 1f;
			Quaternion rotation = transform.rotation;
			if (m_Orthographic)
			{
				Vector3 origin = transform.position + rotation * new Vector3(nx * m_OrthographicSize * m_Aspect, ny * m_OrthographicSize, NearClipPlane);
				return new Ray(origin, rotation * Vector3.forward);
			}
			float halfHeight = MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 direction = rotation * new Vector3(nx * halfHeight * m_Aspect, ny * halfHeight, 1f);
			return new Ray(transform.position + direction * NearClipPlane, direction);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		bool ownMaterial;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// True whenever the renderer is enabled on an active object, unlike Unity, where some
		/// camera must see the renderer.
		/// </summary>
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

		/// <summary>This renderer's own material: made on first use as a copy of the one it was given (or a blank one).</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					m_Material = m_Material != null ? new Material(m_Material) : new Material();
					m_Material.name += " (Instance)";
					ownMaterial = true;
				}
				return m_Material;
			}
			set { m_Material = value; ownMaterial = true; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Color color { get; set; } = Color.white;
		public Vector2 mainTextureOffset { get; set; }

		public Material() { name = "Material"; }
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
			foreach (var pair in source.textures) textures[pair.Key] = pair.Value;
		}
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { textures.TryGetValue(propertyName, out Texture t); return t; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>A texture that holds its pixels (row 0 at the bottom, as in Unity).</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored. Pixels are always kept as full-precision
		/// colours, so no value is rounded to the format as Unity would round it.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>Copies a region of the active render texture (or the screen when none is active) to (destX, destY); nothing is ever drawn there, so the pixels are black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
			int sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx < 0 || sy < 0 || sx >= sourceWidth || sy >= sourceHeight) continue;
					if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
					pixels[dy * width + dx] = Color.black;
				}
		}

		/// <summary>Pixels are kept as set; there is no graphics card to upload them to.</summary>
		public void Apply() { }

		/// <summary>A PNG file (8-bit RGBA) of the pixels.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int row = height - 1; row >= 0; row--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[row * width + x];
					raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
				}
			}
			var compressed = new MemoryStream();
			using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			BigEndian(header, 0, width); BigEndian(header, 4, height);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", compressed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Loads an 8-bit, non-interlaced PNG (grey, RGB, grey+alpha or RGBA) and takes its size; false for anything else.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only PNG is read, unlike Unity, whose LoadImage also takes JPG. 16-bit, palette and
			// interlaced PNGs, which Unity loads, give false here.
			try
			{
				if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
				int w = 0, h = 0, colorType = -1, channels = 0;
				var idat = new MemoryStream();
				for (int at = 8; at + 8 <= data.Length;)
				{
					int length = ReadBigEndian(data, at);
					string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
					int body = at + 8;
					if (type == "IHDR")
					{
						w = ReadBigEndian(data, body); h = ReadBigEndian(data, body + 4);
						colorType = data[body + 9];
						channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
						if (data[body + 8] != 8 || channels == 0 || data[body + 12] != 0) return false;
					}
					else if (type == "IDAT") idat.Write(data, body, length);
					else if (type == "IEND") break;
					at = body + length + 4;
				}
				if (w <= 0 || h <= 0) return false;

				var raw = new MemoryStream();
				idat.Position = 0;
				using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
				byte[] bytes = raw.ToArray();
				int stride = w * channels;
				if (bytes.Length < h * (stride + 1)) return false;
				var image = new byte[h * stride];
				for (int row = 0; row < h; row++)
				{
					int filter = bytes[row * (stride + 1)], src = row * (stride + 1) + 1, dst = row * stride;
					for (int i = 0; i < stride; i++)
					{
						int a = i >= channels ? image[dst + i - channels] : 0;
						int b = row > 0 ? image[dst - stride + i] : 0;
						int c = row > 0 && i >= channels ? image[dst - stride + i - channels] : 0;
						int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
						image[dst + i] = (byte)(bytes[src + i] + predictor);
					}
				}

				width = w; height = h; pixels = new Color[w * h];
				for (int row = 0; row < h; row++)
					for (int x = 0; x < w; x++)
					{
						int p = row * stride + x * channels;
						float r = image[p] / 255f, g = r, bl = r, al = 1f;
						if (channels >= 3) { g = image[p + 1] / 255f; bl = image[p + 2] / 255f; }
						if (channels == 2) al = image[p + 1] / 255f;
						if (channels == 4) al = image[p + 3] / 255f;
						pixels[(h - 1 - row) * w + x] = new Color(r, g, bl, al);
					}
				return true;
			}
			catch (InvalidDataException) { return false; }
			catch (IndexOutOfRangeException) { return false; }
			catch (ArgumentException) { return false; }
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
		static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }
		static void BigEndian(byte[] buffer, int at, int value)
		{
			buffer[at] = (byte)(value >> 24); buffer[at + 1] = (byte)(value >> 16); buffer[at + 2] = (byte)(value >> 8); buffer[at + 3] = (byte)value;
		}
		static int ReadBigEndian(byte[] buffer, int at) { return buffer[at] << 24 | buffer[at + 1] << 16 | buffer[at + 2] << 8 | buffer[at + 3]; }

		static void Chunk(Stream png, string type, byte[] body)
		{
			var length = new byte[4];
			BigEndian(length, 0, body.Length);
			png.Write(length);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			png.Write(typeBytes);
			png.Write(body);
			uint crc = Crc32(Crc32(0xFFFFFFFFu, typeBytes), body) ^ 0xFFFFFFFFu;
			var crcBytes = new byte[4];
			BigEndian(crcBytes, 0, (int)crc);
			png.Write(crcBytes);
		}

		static uint[] crcTable;
		static uint Crc32(uint crc, byte[] bytes)
		{
			if (crcTable == null)
			{
				var table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			foreach (byte b in bytes) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}

	/// <summary>An off-screen target; nothing is rendered into it, so reading it gives black pixels.</summary>
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		/// <summary>
		/// The depth and format arguments are ignored.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
		/// <summary>
		/// Always succeeds, as nothing is allocated.
		/// </summary>
		public bool Create() { return true; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		/// <summary>A sprite over a region of the texture; the region must lie inside it (as in Unity).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) throw new ArgumentNullException("texture");
			if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
				throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
			// The pivot and pixelsPerUnit arguments are dropped, so the sprite keeps no pivot or
			// size in world units as Unity's does.
			return new Sprite { texture = texture, rect = rect, name = texture.name };
		}
	}

	public class Light : Behaviour
	{
		[SerializeField] float m_Intensity = 1f;
		[SerializeField] Color m_Color = Color.white;
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class ParticleSystem : Component
	{
		[SerializeField] Color m_StartColor = Color.white;
		[SerializeField] bool m_EnableEmission = true;
		[SerializeField] bool m_Playing = true;
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public struct AnimatorStateInfo
	{
		readonly string state;
		internal AnimatorStateInfo(string state) { this.state = state; }
		public bool IsName(string name) { return state == name; }
	}

	/// <summary>Keeps the parameters set on it; a trigger makes the state of that name the current one.</summary>
	public class Animator : Behaviour
	{
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		internal readonly Dictionary<string, int> integers = new Dictionary<string, int>();
		internal string state = "";

		public void SetTrigger(string name) { state = name; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetInteger(string name, int value) { integers[name] = value; }
		/// <summary>
		/// The layer index is ignored: every layer reports the state last named by SetTrigger.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state); }
	}

	public class AnimationClip : Object
	{
		/// <summary>Seconds (settable here: there is no imported animation to measure).</summary>
		public float length { get; set; }
	}

	/// <summary>Legacy animation: holds named clips; Play plays the default clip for its length.</summary>
	public class Animation : Behaviour
	{
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<string> m_Names = new List<string>();
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		AnimationClip played;
		float playedAt;

		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
		/// <summary>
		/// The clip's wrap mode is not consulted, so a looping clip counts as stopped after one
		/// length, unlike Unity, where it plays on.
		/// </summary>
		public bool isPlaying { get { return played != null && Time.time - playedAt < played.length; } }

		public void AddClip(AnimationClip clip, string newName) { m_Names.Add(newName); m_Clips.Add(clip); }
		public AnimationClip GetClip(string name)
		{
			int index = m_Names.IndexOf(name);
			return index >= 0 ? m_Clips[index] : null;
		}
		public bool Play()
		{
			if (m_Clip == null) return false;
			played = m_Clip;
			playedAt = Time.time;
			return true;
		}
	}

	/// <summary>Editor-only drawing helpers: nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
	}
}
