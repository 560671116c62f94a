// Stand-in for the Unity engine's components and assets (UnityEngine): renderers, materials, textures, cameras,
// colliders, Resources, WWW and AssetBundle. There is no renderer here: pixels exist only in Texture2D.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Material() { }
		public Material(Material source) { CopyFrom(source); }
		void CopyFrom(Material s)
		{
			name = s.name; color = s.color;
			foreach (var p in s.textures) textures[p.Key] = p.Value;
			foreach (var p in s.offsets) offsets[p.Key] = p.Value;
			foreach (var p in s.scales) scales[p.Key] = p.Value;
			foreach (var p in s.floats) floats[p.Key] = p.Value;
		}
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { Vector2 v; return scales.TryGetValue("_MainTex", out v) ? v : Vector2.one; } set { scales["_MainTex"] = value; } }
		public Texture GetTexture(string n) { Texture t; return textures.TryGetValue(n, out t) ? t : null; }
		public void SetTexture(string n, Texture t) { textures[n] = t; }
		public Vector2 GetTextureOffset(string n) { Vector2 v; return offsets.TryGetValue(n, out v) ? v : Vector2.zero; }
		public void SetTextureOffset(string n, Vector2 v) { offsets[n] = v; }
		public float GetFloat(string n) { float f; return floats.TryGetValue(n, out f) ? f : 0; }
		public void SetFloat(string n, float f) { floats[n] = f; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		internal bool ownMaterial;
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
		public Material material
		{
			get
			{
				if (!ownMaterial) { sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial); ownMaterial = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}
		Material[] others = new Material[0];	// the materials after the first
		public Material[] materials
		{
			// Only the first material is copied on access, while the rest are handed back as they
			// are; Unity's materials copies every one of them.
			get { Material[] all = new Material[1 + others.Length]; all[0] = material; others.CopyTo(all, 1); return all; }
			set { if (value.Length > 0) material = value[0]; others = value.Skip(1).ToArray(); }
		}
		/// <summary>
		/// Rotation is ignored here: the size is only scaled by lossyScale, unlike Unity, whose
		/// world bounds enclose the rotated box.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.TransformPoint(localBounds.center), Vector3.Scale(transform.lossyScale, localBounds.size)); } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Mesh : Object { public Bounds bounds = new Bounds(Vector3.zero, Vector3.one); }
	public class MeshFilter : Component { public Mesh sharedMesh, mesh; }

	/// <summary>The legacy particle emitter: its settings only, as nothing is drawn.</summary>
	public class ParticleEmitter : Component { public bool emit = true; public float maxEmission; }

	public class TextMesh : Component
	{
		public string text = "";
		public float characterSize = 1;
		public Color color = Color.white;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); } }
	}
	public class BoxCollider : Collider { }

	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		/// <summary>Stops short, with no slide, of any other collider the move would enter: the code tests whether it moved.</summary>
		public void Move(Vector3 motion)
		{
			// This Move returns nothing, where Unity's returns CollisionFlags.
			Vector3 to = transform.position + motion;
			foreach (Collider c in FindObjectsOfType(typeof(Collider)))
				if (c != this && c.enabled && Holds(c.bounds, to) && !Holds(c.bounds, transform.position)) return;
			transform.position = to;
		}
		bool Holds(Bounds b, Vector3 p)
		{
			Vector3 d = p - b.center, e = b.extents;
			return Math.Abs(d.x) < e.x + radius && Math.Abs(d.y) < e.y + radius && Math.Abs(d.z) < e.z + radius;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth;
		public RenderTexture targetTexture;
		public Color backgroundColor = Color.black;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		/// <summary>
		/// With no camera tagged MainCamera this falls back to any camera, where Unity gives null.
		/// </summary>
		public static Camera main { get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.tag == "MainCamera") ?? (Camera)Object.FindObjectOfType(typeof(Camera)); } }
		float Height { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float Width { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		// A plain pinhole camera: enough for the code's picking math; there is no renderer.
		public Ray ScreenPointToRay(Vector3 p)
		{
			float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			Vector3 d = new Vector3((p.x / Width * 2 - 1) * t * Width / Height, (p.y / Height * 2 - 1) * t, 1);
			// The ray starts at the camera's position, not on the near clip plane as in Unity.
			return new Ray(transform.position, transform.TransformDirection(d));
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			if (Math.Abs(l.z) < 1e-6f) return new Vector3(Width / 2, Height / 2, 0);
			return new Vector3((l.x / l.z / (t * Width / Height) + 1) / 2 * Width, (l.y / l.z / t + 1) / 2 * Height, l.z);
		}
	}


	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public int anisoLevel;
	}
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		/// <summary>
		/// The depth argument is dropped here, while Unity keeps it as the texture's depth.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
		public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public class AssetBundle : Object
	{
		internal string prefabName;
		/// <summary>A bundle's bytes name a prefab of the prefab table.</summary>
		public Object mainAsset { get { return Engine.LoadPrefab(prefabName); } }
		/// <summary>
		/// A name with no prefab falls back to the main asset, where Unity gives null.
		/// </summary>
		public Object Load(string name) { return Engine.LoadPrefab(name) ?? mainAsset; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Resources
	{
		/// <summary>The folder that Resources.Load reads (src/Resources); found from the working folder when not set.</summary>
		public static string Root;
		static string Folder()
		{
			if (Root != null) return Root;
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Root = Path.Combine(d.FullName, "src", "Resources");
			return Root = "Resources";
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				GameObject g = Engine.LoadPrefab(path);
				if (g != null || type == typeof(GameObject)) return g;
			}
			string dir = Path.GetDirectoryName(Path.Combine(Folder(), path));
			string file = !Directory.Exists(dir) ? null : Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
			// a skin is engine data: any skin asked for is the default skin
			if (file == null) return type == typeof(GUISkin) || path.StartsWith("GUISkin/") ? new GUISkin { name = path } : null;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Object o = null;
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
			{
				if (!type.IsAssignableFrom(typeof(Texture2D))) return null;
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(File.ReadAllBytes(file));
				o = t;
			}
			else if (ext == ".json" || ext == ".txt" || ext == ".bytes")
			{
				if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
				o = new TextAsset { bytes = File.ReadAllBytes(file) };
			}
			if (o != null) o.name = path;
			return o;
		}
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static void UnloadUnusedAssets() { }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<byte[]> task;
		public string url;
		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://")) task = Task.FromResult(File.ReadAllBytes(url.Substring(7)));
			else task = Task.Run(async () =>
			{
				HttpResponseMessage r = await client.GetAsync(url);
				r.EnsureSuccessStatusCode();
				return await r.Content.ReadAsByteArrayAsync();
			});
		}
		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return task.IsFaulted ? task.Exception.InnerException.Message : null; } }
		public byte[] bytes { get { return task.IsCompleted && !task.IsFaulted ? task.Result : null; } }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			// Without bytes this is a fresh 2x2 texture, where Unity gives a small question-mark
			// image.
			get { Texture2D t = new Texture2D(2, 2); if (bytes != null) t.LoadImage(bytes); return t; }
		}
		public AssetBundle assetBundle { get { return bytes == null ? null : new AssetBundle { prefabName = System.Text.Encoding.UTF8.GetString(bytes) }; } }
		/// <summary>
		/// This does nothing, while Unity's Dispose stops a download that is still running.
		/// </summary>
		public void Dispose() { }
	}
}
