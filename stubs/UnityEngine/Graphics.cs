// Stand-in for the Unity engine's rendering, physics and animation types: textures, meshes, materials,
// sprites and fonts hold their data and nothing is drawn; cameras map screen points to rays;
// Physics.Raycast hits BoxColliders; Animation plays declared clips in virtual time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.width = width; this.height = height; this.format = format;
			pixels = new Color[width * height];
		}
		public TextureFormat format { get; private set; }
		/// <summary>
		/// Coordinates outside the texture are always clamped here, whatever wrapMode says; Unity
		/// clamps or repeats them according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>
		/// Empty here, since GetPixel reads the same array SetPixel writes; in Unity, Apply uploads
		/// the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// This stub always gives a new shader carrying the name, unlike Unity, which returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>
		/// Only shader, color and mainTexture are copied, so values set through SetFloat,
		/// SetTexture or SetColor under other names are lost; Unity copies every property of the
		/// source material.
		/// </summary>
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public void SetTexture(string property, Texture texture) { properties[property] = texture; if (property == "_MainTex") mainTexture = texture; }
		public void SetColor(string property, Color c) { properties[property] = c; if (property == "_Color") color = c; }
		public void SetFloat(string property, float value) { properties[property] = value; }
		public float GetFloat(string property) { return properties.TryGetValue(property, out var v) && v is float f ? f : 0f; }
	}

	public sealed class Mesh : Object, ICloneableAsset
	{
		// As in Unity, the arrays are copied in and out: the mesh keeps its own data.
		Vector3[] vertexData = new Vector3[0], normalData = new Vector3[0];
		Vector2[] uvData = new Vector2[0];
		Color[] colorData = new Color[0];
		Color32[] color32Data = new Color32[0];
		int[] triangleData = new int[0];
		public Vector3[] vertices { get { return (Vector3[])vertexData.Clone(); } set { vertexData = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])normalData.Clone(); } set { normalData = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvData.Clone(); } set { uvData = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colorData.Clone(); } set { colorData = (Color[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])color32Data.Clone(); } set { color32Data = (Color32[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangleData.Clone(); } set { triangleData = (int[])value.Clone(); } }
		public int vertexCount { get { return vertexData.Length; } }
		public void RecalculateBounds() { }
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
		public Object CloneAsset()
		{
			return new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(),
				colors = (Color[])colors.Clone(), colors32 = (Color32[])colors32.Clone(), triangles = (int[])triangles.Clone() };
		}
	}

	public class MeshFilter : Component, IAfterClone
	{
		Mesh shared;
		Mesh own;
		/// <summary>Unity gives each filter its own copy of the mesh on first use.</summary>
		public Mesh mesh
		{
			get { if (own == null) { own = shared != null ? (Mesh)shared.CloneAsset() : new Mesh(); shared = own; } return own; }
			set { own = value; shared = value; }
		}
		void IAfterClone.AfterClone(Component source) { own = null; }
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[] { new Material((Shader)null) };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// material and sharedMaterial are the same object in this stub; Unity's material getter
		/// gives the renderer its own copy of the shared material on first use.
		/// </summary>
		public Material material { get { return mats[0]; } set { mats[0] = value; } }
		public Material sharedMaterial { get { return mats[0]; } set { mats[0] = value; } }
		public Material[] materials { get { return mats; } set { mats = value; } }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		/// <summary>
		/// The pivot is dropped in this stub; Unity keeps it on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public TextAnchor anchor { get; set; }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
	}

	public class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying { get { return playing; } }
		public bool loop { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public void Play() { playing = true; }
		public void Play(bool withChildren) { playing = true; }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { playing = false; }
		public void Pause() { playing = false; }
		public void Clear() { }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The ray's entry distance into the box (in its own space), or -1.</summary>
		internal float Intersect(Ray ray)
		{
			var t = transform;
			var o = t.InverseTransformPoint(ray.origin) - center;
			var d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float half = Mathf.Abs(size[i]) / 2f;
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < -half || o[i] > half) return -1f; continue; }
				float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
			}
			// as in Unity, a ray that starts inside the collider does not hit it
			if (tmax < tmin || tmin < 0f) return -1f;
			return Vector3.Distance(ray.origin, t.TransformPoint(o + center + d * tmin));
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity); }
		/// <summary>
		/// Only BoxColliders can be hit here, and no layer mask exists; Unity's Raycast tests every
		/// collider type.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = default(RaycastHit);
			float best = float.PositiveInfinity;
			foreach (var box in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!box.enabled) continue;
				float d = box.Intersect(ray);
				if (d < 0f || d > maxDistance || d >= best) continue;
				best = d;
				hit = new RaycastHit { collider = box, distance = d, point = ray.GetPoint(d) };
			}
			return hit.collider != null;
		}
	}

	/// <summary>An orthographic camera maps the screen onto its size around its position; a perspective one casts from its position.</summary>
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 1f;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

		public Ray ScreenPointToRay(Vector3 p)
		{
			// The point is mapped across the whole screen, ignoring rect; Unity maps it within the
			// camera's pixel rectangle.
			float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
			var t = transform;
			if (orthographic)
				return new Ray(t.position + t.rotation * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f), t.forward);
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Ray(t.position, t.rotation * new Vector3(nx * tan * aspect, ny * tan, 1f));
		}
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		public readonly List<AnimationEvent> events = new List<AnimationEvent>();
	}

	public sealed class AnimationState
	{
		internal AnimationClip clip;
		public string name { get { return clip.name; } }
		public float length { get { return clip.length; } }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public float weight { get; set; } = 1f;
	}

	/// <summary>
	/// The clips are art: a resource declares what the code needs of each, as "Name length Method@time …".
	/// Play runs a clip in virtual time: isPlaying until its length has passed, its events sent on time.
	/// A clip that is not declared ends at once.
	/// </summary>
	public class Animation : Behaviour, IEnumerable, IEngineAware, IAfterClone
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		readonly List<AnimationState> playing = new List<AnimationState>();
		bool hooked;
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationClip clip { get; set; }

		/// <summary>Declared clips: "Name length [Method@time …]".</summary>
		public string[] clips
		{
			set
			{
				foreach (var spec in value)
				{
					var parts = spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					var c = new AnimationClip { name = parts[0], length = parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0f };
					foreach (var ev in parts.Skip(2))
					{
						var at = ev.Split('@');
						c.events.Add(new AnimationEvent { functionName = at[0], time = at.Length > 1 ? float.Parse(at[1], System.Globalization.CultureInfo.InvariantCulture) : 0f });
					}
					AddClip(c, c.name);
				}
			}
		}

		public void AddClip(AnimationClip c, string newName) { states[newName] = new AnimationState { clip = c }; }
		public AnimationState this[string clipName] { get { return Get(clipName); } }
		public IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }
		AnimationState Get(string clipName)
		{
			if (!states.TryGetValue(clipName, out var s)) states[clipName] = s = new AnimationState { clip = new AnimationClip { name = clipName } };
			return s;
		}

		public bool isPlaying { get { return playing.Count > 0; } }
		public bool IsPlaying(string clipName) { return playing.Any(s => s.name == clipName); }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string clipName) { return Play(clipName, PlayMode.StopSameLayer); }
		/// <summary>
		/// The mode is ignored and every playing clip stops. A clip never declared is made on the
		/// spot with length 0, so it ends at once, yet true is still returned; Unity returns false
		/// when the clip is missing.
		/// </summary>
		public bool Play(string clipName, PlayMode mode)
		{
			Hook();
			playing.Clear();
			var s = Get(clipName);
			s.time = 0f;
			s.enabled = true;
			playing.Add(s);
			Advance(s, 0f);
			return true;
		}
		/// <summary>
		/// No blending in this stub: the clip starts at once, as with Play.
		/// </summary>
		public void CrossFade(string clipName) { Play(clipName); }
		public void CrossFade(string clipName, float fadeLength) { Play(clipName); }
		public void Stop() { playing.Clear(); }
		public void Stop(string clipName) { playing.RemoveAll(s => s.name == clipName); }
		/// <summary>
		/// Empty here; Unity applies the current animation state to the object.
		/// </summary>
		public void Sample() { }
		public void Rewind() { foreach (var s in playing) s.time = 0f; }

		void Hook()
		{
			if (hooked) return;
			hooked = true;
			Engine.FrameStart += Tick;
		}

		void Tick()
		{
			if (destroyed) { Engine.FrameStart -= Tick; return; }
			if (!enabled || !gameObject.activeInHierarchy) return;
			foreach (var s in playing.ToArray()) Advance(s, Engine.FrameDelta * s.speed);
		}

		void Advance(AnimationState s, float step)
		{
			float from = s.time, to = s.time + step;
			s.time = to;
			foreach (var ev in s.clip.events)
				if ((step == 0f && ev.time <= 0f) || (ev.time > from && ev.time <= to + 1e-5f))
					gameObject.SendMessage(ev.functionName, null, SendMessageOptions.DontRequireReceiver);
			if (to >= s.clip.length - 1e-5f && s.clip.wrapMode != WrapMode.Loop && wrapMode != WrapMode.Loop)
			{
				s.time = s.clip.length;
				playing.Remove(s);
			}
		}

		void IAfterClone.AfterClone(Component source)
		{
			var own = new Dictionary<string, AnimationState>();
			foreach (var pair in ((Animation)source).states) own[pair.Key] = new AnimationState { clip = pair.Value.clip };
			typeof(Animation).GetField("states", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, own);
			playing.Clear();
			hooked = false;
		}

		void IEngineAware.OnEngineEnable() { if (playAutomatically && clip != null && !isPlaying) Play(clip.name); }
		void IEngineAware.OnEngineDisable() { playing.Clear(); }
	}
}
