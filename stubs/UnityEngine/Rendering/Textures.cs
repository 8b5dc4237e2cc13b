// Stand-in of Unity's textures, render textures and sprites for running Lorbetor off the engine: Texture2D keeps real pixels (PNG in and out); ReadPixels reads what the camera drawing into the active target sees (Rendered), or what Camera.Render() kept in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public virtual bool isReadable { get { return false; } }
		/// <summary>
		/// Every texture reports R8G8B8A8_SRGB here, whatever its TextureFormat or
		/// RenderTextureFormat; Unity reports each texture's own format.
		/// </summary>
		public virtual GraphicsFormat graphicsFormat { get { return GraphicsFormat.R8G8B8A8_SRGB; } }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] m_Pixels;
		private TextureFormat m_Format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			// mipChain is ignored: no mip levels are kept, only the one level of pixels.
			Init(width, height, textureFormat);
		}

		public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
		{
			// format and flags are ignored: the texture is always RGBA32 here, where Unity makes
			// it in the given graphics format.
			Init(width, height, TextureFormat.RGBA32);
		}

		private void Init(int inWidth, int inHeight, TextureFormat inFormat)
		{
			base.width = inWidth;
			base.height = inHeight;
			m_Format = inFormat;
			m_Pixels = new Color[inWidth * inHeight];
			for (int i = 0; i < m_Pixels.Length; i++)
				m_Pixels[i] = Color.white;
			name = string.Empty;
		}

		public TextureFormat format { get { return m_Format; } }
		public override bool isReadable { get { return true; } }

		public Color GetPixel(int x, int y)
		{
			// Coordinates off the texture are clamped to its edge here whatever the wrap mode;
			// Unity repeats them under the default Repeat wrap mode.
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return m_Pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			m_Pixels[y * width + x] = color;
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		/// <summary>
		/// makeNoLongerReadable is ignored: the pixels stay readable here, where Unity would free
		/// the CPU copy.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>Reads from the active render target (the screen when none): each pixel is what the camera drawing into it sees there.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			Draw(new Rendered(RenderTexture.active, source), source, destX, destY);
		}

		/// <summary>Sets the pixels from the destination on to what is drawn on the source rectangle.</summary>
		internal void Draw(Rendered inRendered, Rect inSource, int inDestX, int inDestY)
		{
			for (int y = 0; y < (int)inSource.height; y++)
				for (int x = 0; x < (int)inSource.width; x++)
					SetPixel(inDestX + x, inDestY + y, inRendered.ColorAt(new Vector2(inSource.x + x + 0.5f, inSource.y + y + 0.5f)));
		}

		public byte[] EncodeToPNG() { return Png.Encode(this); }

		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			Color32[] pixels;
			// Only 8-bit, non-interlaced PNG decodes here; JPG and other PNG give false and leave
			// the texture as it was, where Unity loads them. markNonReadable is ignored, where
			// Unity would free the CPU copy.
			if (!Png.Decode(data, out w, out h, out pixels))
				return false;
			Init(w, h, m_Format);
			for (int i = 0; i < pixels.Length; i++)
				m_Pixels[i] = pixels[i];
			return true;
		}

		/// <summary>PNG with 8-bit RGBA, rows from the top as PNG stores them (Unity's rows start at the bottom).</summary>
		private static class Png
		{
			static private readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			static private uint[] s_CrcTable;

			static public byte[] Encode(Texture2D inTexture)
			{
				int w = inTexture.width, h = inTexture.height;
				byte[] raw = new byte[h * (w * 4 + 1)];
				int o = 0;
				for (int y = h - 1; y >= 0; y--)
				{
					raw[o++] = 0;
					for (int x = 0; x < w; x++)
					{
						Color32 c = inTexture.m_Pixels[y * w + x];
						raw[o++] = c.r;
						raw[o++] = c.g;
						raw[o++] = c.b;
						raw[o++] = c.a;
					}
				}
				using (MemoryStream stream = new MemoryStream())
				{
					stream.Write(s_Signature, 0, s_Signature.Length);
					byte[] header = new byte[13];
					WriteInt(header, 0, w);
					WriteInt(header, 4, h);
					header[8] = 8;
					header[9] = 6;
					WriteChunk(stream, "IHDR", header);
					using (MemoryStream z = new MemoryStream())
					{
						using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
							zs.Write(raw, 0, raw.Length);
						WriteChunk(stream, "IDAT", z.ToArray());
					}
					WriteChunk(stream, "IEND", new byte[0]);
					return stream.ToArray();
				}
			}

			static public bool Decode(byte[] inData, out int outWidth, out int outHeight, out Color32[] outPixels)
			{
				outWidth = outHeight = 0;
				outPixels = null;
				if (inData == null || inData.Length < 8)
					return false;
				for (int i = 0; i < 8; i++)
					if (inData[i] != s_Signature[i])
						return false;
				int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
				MemoryStream idat = new MemoryStream();
				byte[] palette = null;
				while (pos + 8 <= inData.Length)
				{
					int len = ReadInt(inData, pos);
					string type = System.Text.Encoding.ASCII.GetString(inData, pos + 4, 4);
					int start = pos + 8;
					if (start + len > inData.Length)
						return false;
					if (type == "IHDR")
					{
						outWidth = ReadInt(inData, start);
						outHeight = ReadInt(inData, start + 4);
						bitDepth = inData[start + 8];
						colorType = inData[start + 9];
						interlace = inData[start + 12];
					}
					else if (type == "PLTE")
					{
						palette = new byte[len];
						Array.Copy(inData, start, palette, 0, len);
					}
					else if (type == "IDAT")
						idat.Write(inData, start, len);
					else if (type == "IEND")
						break;
					pos = start + len + 4;
				}
				if (bitDepth != 8 || interlace != 0 || outWidth <= 0 || outHeight <= 0)
					return false;
				int channels;
				switch (colorType)
				{
					case 0: channels = 1; break;
					case 2: channels = 3; break;
					case 3: channels = 1; break;
					case 4: channels = 2; break;
					case 6: channels = 4; break;
					default: return false;
				}
				int stride = outWidth * channels;
				byte[] raw = new byte[outHeight * (stride + 1)];
				idat.Position = 0;
				using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int read = 0, n;
					while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0)
						read += n;
					if (read < raw.Length)
						return false;
				}
				byte[] prev = new byte[stride], cur = new byte[stride];
				outPixels = new Color32[outWidth * outHeight];
				for (int row = 0; row < outHeight; row++)
				{
					int rowStart = row * (stride + 1);
					byte filter = raw[rowStart];
					for (int i = 0; i < stride; i++)
					{
						int a = i >= channels ? cur[i - channels] : 0;
						int b = prev[i];
						int c = i >= channels ? prev[i - channels] : 0;
						int x = raw[rowStart + 1 + i];
						switch (filter)
						{
							case 1: x += a; break;
							case 2: x += b; break;
							case 3: x += (a + b) / 2; break;
							case 4: x += Paeth(a, b, c); break;
						}
						cur[i] = (byte)x;
					}
					int y = outHeight - 1 - row;
					for (int px = 0; px < outWidth; px++)
					{
						int i = px * channels;
						Color32 col;
						switch (colorType)
						{
							case 0: col = new Color32(cur[i], cur[i], cur[i], 255); break;
							case 2: col = new Color32(cur[i], cur[i + 1], cur[i + 2], 255); break;
							case 3:
								int p = cur[i] * 3;
								col = palette != null && p + 2 < palette.Length ? new Color32(palette[p], palette[p + 1], palette[p + 2], 255) : new Color32(0, 0, 0, 255);
								break;
							case 4: col = new Color32(cur[i], cur[i], cur[i], cur[i + 1]); break;
							default: col = new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]); break;
						}
						outPixels[y * outWidth + px] = col;
					}
					byte[] swap = prev;
					prev = cur;
					cur = swap;
				}
				return true;
			}

			static private int Paeth(int a, int b, int c)
			{
				int p = a + b - c;
				int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
				if (pa <= pb && pa <= pc)
					return a;
				return pb <= pc ? b : c;
			}

			static private void WriteChunk(Stream inStream, string inType, byte[] inData)
			{
				byte[] len = new byte[4];
				WriteInt(len, 0, inData.Length);
				inStream.Write(len, 0, 4);
				byte[] typeAndData = new byte[4 + inData.Length];
				System.Text.Encoding.ASCII.GetBytes(inType, 0, 4, typeAndData, 0);
				Array.Copy(inData, 0, typeAndData, 4, inData.Length);
				inStream.Write(typeAndData, 0, typeAndData.Length);
				byte[] crc = new byte[4];
				WriteInt(crc, 0, (int)Crc(typeAndData));
				inStream.Write(crc, 0, 4);
			}

			static private uint Crc(byte[] inData)
			{
				if (s_CrcTable == null)
				{
					s_CrcTable = new uint[256];
					for (uint n = 0; n < 256; n++)
					{
						uint c = n;
						for (int k = 0; k < 8; k++)
							c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
						s_CrcTable[n] = c;
					}
				}
				uint crc = 0xFFFFFFFFu;
				foreach (byte b in inData)
					crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
				return crc ^ 0xFFFFFFFFu;
			}

			static private void WriteInt(byte[] outBuffer, int inOffset, int inValue)
			{
				outBuffer[inOffset] = (byte)(inValue >> 24);
				outBuffer[inOffset + 1] = (byte)(inValue >> 16);
				outBuffer[inOffset + 2] = (byte)(inValue >> 8);
				outBuffer[inOffset + 3] = (byte)inValue;
			}

			static private int ReadInt(byte[] inBuffer, int inOffset)
			{
				return (inBuffer[inOffset] << 24) | (inBuffer[inOffset + 1] << 16) | (inBuffer[inOffset + 2] << 8) | inBuffer[inOffset + 3];
			}
		}
	}

	/// <summary>
	/// What is drawn on a rectangle of a render target, as cheaply as the stand-in can tell: at each pixel, the camera drawing there (into
	/// the texture, or the screen's last-drawn camera whose viewport holds the pixel: the deepest, the main camera of equals) sees the nearest mesh that the ray through the pixel
	/// meets, among the enabled renderers on its layers, in its material's colour there: a painted part's colour slot (the red of the
	/// vertex colour names it: 1 for slot 0, 0.9 for slot 1...) set on the renderer's property block, times its pattern; else the
	/// block's or material's colour. Where nothing is met, the pixel is clear; where no camera draws, it is what the texture kept from
	/// the last Camera.Render() into it, else clear.
	/// </summary>
	internal sealed class Rendered
	{
		private readonly RenderTexture m_Target;
		private readonly List<Camera> m_Cameras = new List<Camera>();
		private readonly Dictionary<Camera, List<(Renderer, Mesh, Rect, Bounds, Matrix4x4)>> m_Seen = new Dictionary<Camera, List<(Renderer, Mesh, Rect, Bounds, Matrix4x4)>>();
		private readonly Dictionary<Camera, (Vector3, Quaternion)> m_Places = new Dictionary<Camera, (Vector3, Quaternion)>();

		/// <summary>
		/// The cameras drawing into the target over the rectangle (only the given one, enabled or not, when one renders now),
		/// last drawn first, and the meshes each one's view holds there.
		/// </summary>
		public Rendered(RenderTexture inTarget, Rect inRect, Camera inRendering = null)
		{
			m_Target = inTarget;
			foreach (Camera cam in StandIn.FindAll(typeof(Camera), false))
			{
				if ((inRendering != null ? cam == inRendering : cam.isActiveAndEnabled && cam.targetTexture == inTarget) && cam.pixelRect.Overlaps(inRect))
					m_Cameras.Add(cam);
			}
			m_Cameras.Sort((a, b) => b.depth != a.depth ? b.depth.CompareTo(a.depth) : b.CompareTag("MainCamera").CompareTo(a.CompareTag("MainCamera")));
			if (m_Cameras.Count == 0)
				return;
			List<Renderer> renderers = new List<Renderer>();
			foreach (Renderer renderer in StandIn.FindAll(typeof(Renderer), false))
				renderers.Add(renderer);
			foreach (Camera cam in m_Cameras)
			{
				List<(Renderer, Mesh, Rect, Bounds, Matrix4x4)> seen = new List<(Renderer, Mesh, Rect, Bounds, Matrix4x4)>();
				foreach (Renderer renderer in renderers)
				{
					MeshFilter filter = renderer.GetComponent<MeshFilter>();
					Mesh mesh = filter != null ? filter.sharedMesh : renderer is SkinnedMeshRenderer skinned ? skinned.sharedMesh : null;
					Rect onScreen;
					if (mesh != null && renderer.isVisible && (cam.cullingMask & (1 << renderer.gameObject.layer)) != 0 && OnScreen(cam, renderer.bounds, out onScreen) && onScreen.Overlaps(inRect))
						seen.Add((renderer, mesh, onScreen, renderer.bounds, renderer.transform.localToWorldMatrix));
				}
				m_Seen[cam] = seen;
				m_Places[cam] = (cam.transform.position, cam.transform.rotation);
			}
		}

		/// <summary>The screen rectangle that the bounds cover, if any of them is ahead of the camera (the whole target when some of them is behind it).</summary>
		static private bool OnScreen(Camera inCamera, Bounds inBounds, out Rect outRect)
		{
			outRect = inCamera.pixelRect;
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			bool ahead = false, behind = false;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = inBounds.center + Vector3.Scale(inBounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
				Vector3 point = inCamera.WorldToScreenPoint(corner);
				if (point.z <= 0)
				{
					behind = true;
					continue;
				}
				ahead = true;
				min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
				max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
			}
			if (!behind)
				outRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
			return ahead;
		}

		public Color ColorAt(Vector2 inPixel)
		{
			foreach (Camera cam in m_Cameras)
			{
				if (cam.pixelRect.Contains(inPixel))
					return ColorSeen(cam, m_Places[cam], m_Seen[cam], inPixel);
			}
			return m_Target != null && m_Target.m_Kept != null ? m_Target.m_Kept.GetPixel((int)inPixel.x, (int)inPixel.y) : Color.clear;
		}

		/// <summary>The colour that the camera, standing at the place, sees through the pixel (its ray is cast only where some mesh's screen rectangle holds the pixel).</summary>
		static private Color ColorSeen(Camera inCamera, (Vector3, Quaternion) inPlace, List<(Renderer, Mesh, Rect, Bounds, Matrix4x4)> inSeen, Vector2 inPixel)
		{
			Color color = Color.clear;
			float nearest = inCamera.farClipPlane;
			Ray ray = default(Ray);
			bool aimed = false;
			foreach ((Renderer renderer, Mesh mesh, Rect onScreen, Bounds bounds, Matrix4x4 toWorld) in inSeen)
			{
				float dist;
				int triangle;
				Vector2 coord;
				Vector3 normal;
				if (!onScreen.Contains(inPixel))
					continue;
				if (!aimed)
				{
					ray = inCamera.ViewportPointToRay(inCamera.ScreenToViewportPoint(inPixel), inPlace.Item1, inPlace.Item2);
					aimed = true;
				}
				if (!bounds.IntersectRay(ray, out dist) || dist >= nearest
					|| !MeshCollider.RaycastTriangles(mesh, toWorld, ray, nearest, out dist, out triangle, out coord, out normal))
					continue;
				nearest = dist;
				color = MaterialColor(renderer, mesh, triangle, coord);
			}
			return color;
		}

		static private Color MaterialColor(Renderer inRenderer, Mesh inMesh, int inTriangle, Vector2 inCoord)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			inRenderer.GetPropertyBlock(block);
			Color[] colors = inMesh.colors;
			int vertex = inMesh.triangles[inTriangle * 3];
			string slot = vertex < colors.Length ? "_Color" + Mathf.RoundToInt((1 - colors[vertex].r) * 10) : null;
			if (slot != null && block.m_Sheet.Has(slot))
			{
				Texture2D pattern = block.GetTexture("_PatternTex") as Texture2D;
				return block.GetColor(slot) * (pattern != null ? pattern.GetPixel((int)(inCoord.x * pattern.width), (int)(inCoord.y * pattern.height)) : Color.white);
			}
			if (block.m_Sheet.Has("_BaseColor"))
				return block.GetColor("_BaseColor");
			if (block.m_Sheet.Has("_Color"))
				return block.GetColor("_Color");
			Material material = inRenderer.sharedMaterial;
			if (material == null)
				return Color.white;
			return material.HasProperty("_BaseColor") ? material.GetColor("_BaseColor") : material.color;
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(Texture2D tex, byte[] data) { return tex.LoadImage(data); }
		public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
		public static byte[] EncodeToPNG(Texture2D tex) { return tex.EncodeToPNG(); }
	}

	public struct RenderTextureDescriptor
	{
		public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
		{
			this.width = width;
			this.height = height;
			this.colorFormat = colorFormat;
			this.depthBufferBits = depthBufferBits;
			msaaSamples = 1;
			sRGB = false;
		}

		public int width { get; set; }
		public int height { get; set; }
		public RenderTextureFormat colorFormat { get; set; }
		public int depthBufferBits { get; set; }
		public int msaaSamples { get; set; }
		public bool sRGB { get; set; }
	}

	public class RenderTexture : Texture
	{
		static private readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

		private RenderTextureDescriptor m_Descriptor;
		private bool m_Created;

		/// <summary>The render target that ReadPixels reads; null for the screen.</summary>
		public static RenderTexture active { get; set; }

		/// <summary>What the last Camera.Render() into this texture drew, read where no camera draws into it now.</summary>
		internal Texture2D m_Kept;

		public RenderTexture(int width, int height, int depth) : this(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depth)) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(new RenderTextureDescriptor(width, height, format, depth)) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
			: this(new RenderTextureDescriptor(width, height, format, depth) { sRGB = readWrite == RenderTextureReadWrite.sRGB }) { }
		public RenderTexture(RenderTextureDescriptor desc)
		{
			m_Descriptor = desc;
			name = string.Empty;
		}

		public RenderTextureDescriptor descriptor { get { return m_Descriptor; } set { m_Descriptor = value; } }
		public override int width { get { return m_Descriptor.width; } set { m_Descriptor.width = value; } }
		public override int height { get { return m_Descriptor.height; } set { m_Descriptor.height = value; } }
		public int depth { get { return m_Descriptor.depthBufferBits; } set { m_Descriptor.depthBufferBits = value; } }
		public int antiAliasing { get { return m_Descriptor.msaaSamples; } set { m_Descriptor.msaaSamples = value; } }
		public RenderTextureFormat format { get { return m_Descriptor.colorFormat; } set { m_Descriptor.colorFormat = value; } }

		public bool Create()
		{
			m_Created = true;
			return true;
		}
		/// <summary>
		/// Release keeps m_Kept, so what the last Camera.Render() left stays readable; in Unity a
		/// released render texture loses its contents.
		/// </summary>
		public void Release() { m_Created = false; }

		public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
		{
			for (int i = 0; i < s_Pool.Count; i++)
			{
				RenderTexture rt = s_Pool[i];
				// A pooled texture is reused here when width, height and colour format match,
				// whatever its depth, MSAA or sRGB setting; Unity matches the whole descriptor.
				if (rt.width == desc.width && rt.height == desc.height && rt.format == desc.colorFormat)
				{
					s_Pool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(desc);
		}
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
		{
			return GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { sRGB = readWrite == RenderTextureReadWrite.sRGB });
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Pool.Contains(temp))
				s_Pool.Add(temp);
		}
	}

	public sealed class Sprite : Object
	{
		private Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(center, new Vector3(size.x, size.y, 0f));
			}
		}

		/// <summary>The sprite's quad, in local units around its pivot.</summary>
		public Vector2[] vertices
		{
			get
			{
				Bounds b = bounds;
				return new Vector2[] { new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y) };
			}
		}
		/// <summary>
		/// Always the two triangles of a quad here; Unity's Sprite.Create makes a tight mesh by
		/// default, which can have other vertices and triangles.
		/// </summary>
		public ushort[] triangles { get { return new ushort[] { 0, 1, 3, 3, 2, 0 }; } }
		public Vector2[] uv
		{
			get
			{
				float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
				Rect r = rect;
				return new Vector2[] { new Vector2(r.xMin / w, r.yMax / h), new Vector2(r.xMax / w, r.yMax / h), new Vector2(r.xMin / w, r.yMin / h), new Vector2(r.xMax / w, r.yMin / h) };
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			sprite.name = string.Empty;
			return sprite;
		}
	}
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 12 }

	[Flags]
	public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
