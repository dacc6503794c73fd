// Stand-in for the Unity engine (not Unity's code): cameras, renderers, textures, audio and animation. Nothing is drawn or
// played: these keep their state and do nothing else.
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public bool orthographic;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public TransparencySortMode transparencySortMode;
        private float? customAspect;
        private Matrix4x4? customProjection;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main =>
            Engine.Objects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public float aspect
        {
            get => customAspect ?? Screen.width * rect.width / (Screen.height * rect.height);
            set => customAspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => customProjection = value;
        }

        /// <summary>View space looks down -z, as in OpenGL.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3(ndc.x * 0.5f + 0.5f, ndc.y * 0.5f + 0.5f, -view.z);
        }

        /// <summary>The point at distance z in front of the camera, on the ray through the viewport point.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 toView = projectionMatrix.inverse;
            Vector3 near = toView.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, -1f));
            Vector3 far = toView.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 1f));
            float t = (position.z + near.z) / (near.z - far.z);
            return worldToCameraMatrix.inverse.MultiplyPoint(near + (far - near) * t);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3((position.x / Screen.width - rect.x) / rect.width, (position.y / Screen.height - rect.y) / rect.height, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 from = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 to = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
            return new Ray(from, to - from);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>Unity's order: left, right, bottom, top, near, far; normals point inside.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Vector4[] rows =
            {
                new Vector4(m.m00, m.m01, m.m02, m.m03), new Vector4(m.m10, m.m11, m.m12, m.m13),
                new Vector4(m.m20, m.m21, m.m22, m.m23), new Vector4(m.m30, m.m31, m.m32, m.m33)
            };
            var planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                Vector4 a = rows[3], b = rows[i / 2];
                float sign = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(a.x + sign * b.x, a.y + sign * b.y, a.z + sign * b.z);
                planes[i] = new Plane { normal = n / n.magnitude, distance = (a.w + sign * b.w) / n.magnitude };
            }
            return planes;
        }

        /// <summary>True unless the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 e = bounds.extents;
                float reach = Mathf.Abs(p.normal.x) * e.x + Mathf.Abs(p.normal.y) * e.y + Mathf.Abs(p.normal.z) * e.z;
                if (Vector3.Dot(p.normal, bounds.center) + p.distance + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        /// <summary>
        /// In this stub material and sharedMaterial are the same object, so a change through either
        /// reaches every renderer that shares it; in Unity, reading material gives this renderer
        /// its own copy first.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }

        /// <summary>A unit cube around the object, in world space.</summary>
        public Bounds bounds
        {
            get
            {
                // The mesh plays no part here: the box always encloses a unit cube through the
                // transform, whereas Unity takes a renderer's bounds from its actual geometry.
                Matrix4x4 m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint(Vector3.zero), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    b.Encapsulate(m.MultiplyPoint(new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)));
                }
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public float time;
        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public sealed class Mesh : Object { }

    public sealed class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset;
        public int passCount => 1;
        public bool SetPass(int pass) => true;
        /// <summary>
        /// The property name is ignored here, so any SetColor call overwrites the main color,
        /// whereas Unity sets only the named property.
        /// </summary>
        public void SetColor(string property, Color value) => color = value;
        /// <summary>
        /// Only "_Color" is reported here, whereas in Unity the answer depends on the material's
        /// shader.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Reads an 8-bit RGB or RGBA PNG (not interlaced); row 0 of the pixels is the image's bottom row.</summary>
        public bool LoadImage(byte[] data)
        {
            var idat = new MemoryStream();
            int colorType = 0;
            for (int pos = 8; pos < data.Length;)
            {
                int length = data[pos] << 24 | data[pos + 1] << 16 | data[pos + 2] << 8 | data[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IHDR")
                {
                    width = data[pos + 10] << 8 | data[pos + 11];
                    height = data[pos + 14] << 8 | data[pos + 15];
                    colorType = data[pos + 17];
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, pos + 8, length);
                }
                pos += length + 12;
            }
            int bpp = colorType == 6 ? 4 : 3;
            int stride = width * bpp;
            var raw = new MemoryStream();
            idat.Position = 2; // the zlib header; DeflateStream reads the rest
            using (var inflate = new DeflateStream(idat, CompressionMode.Decompress))
            {
                inflate.CopyTo(raw);
            }
            byte[] src = raw.ToArray();
            var prev = new byte[stride];
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int filter = src[y * (stride + 1)];
                var row = new byte[stride];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? row[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    row[x] = (byte)(src[y * (stride + 1) + 1 + x] + predictor);
                }
                for (int x = 0; x < width; x++)
                {
                    pixels[(height - 1 - y) * width + x] = new Color32(row[x * bpp], row[x * bpp + 1], row[x * bpp + 2], bpp == 4 ? row[x * bpp + 3] : (byte)255);
                }
                prev = row;
            }
            // This stub always reports success, even for data it could not decode; Unity's
            // LoadImage returns false when the data cannot be loaded and also accepts JPG.
            return true;
        }
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture;
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public sealed class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        public float volume = 1f;
        public float time;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class AnimationClip : Object
    {
        public float length;
    }

    public sealed class AnimationState
    {
        public string name;
        public float time;
        public float speed = 1f;
        public float weight;
        public float normalizedTime;
        public bool enabled;
        public AnimationClip clip;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        // The clips and their names are serialized, so a copy made by Instantiate has them too; states are each object's own.
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] private List<string> clipNames = new List<string>();
        private Dictionary<string, AnimationState> states;
        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool isPlaying { get; private set; }

        private Dictionary<string, AnimationState> States =>
            states ?? (states = clipNames.Select((n, i) => new AnimationState { name = n, clip = clips[i] }).ToDictionary(s => s.name));
        public AnimationState this[string name] => States.TryGetValue(name, out AnimationState s) ? s : null;
        public IEnumerator GetEnumerator() => States.Values.ToList().GetEnumerator();
        public int GetClipCount() => States.Count;
        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(clip);
            clipNames.Add(newName);
            States[newName] = new AnimationState { name = newName, clip = clip };
        }
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public bool Play() => isPlaying = clip != null;
        public bool Play(string animation) => isPlaying = States.ContainsKey(animation);
        /// <summary>
        /// Here the animation starts at once, whereas Unity's PlayQueued waits until the animations
        /// already playing have finished.
        /// </summary>
        public void PlayQueued(string animation) => Play(animation);
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing here; in Unity, Sample applies the current state of the animations to the
        /// object.
        /// </summary>
        public void Sample() { }
    }

    public sealed class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public sealed class GUISkin : Object { }

    /// <summary>Immediate-mode GUI of the debug components: nothing is shown, no button is ever pressed.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; set; }
    }

    public static class GUILayout
    {
        public static bool Button(string text) => false;
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
    }

    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Viewport(Rect r) { }
    }
}
