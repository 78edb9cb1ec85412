// Stand-in for the Unity engine: textures, sprites, sound, materials, meshes, colliders, bodies
// and physics queries, kept as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; pixels = new Color[width * height];
        }
        /// <summary>
        /// Takes an array of any length, whereas Unity throws when the array is shorter than width
        /// times height.
        /// </summary>
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offset) { Array.Copy(values, 0, data, offset, Math.Min(values.Length, data.Length - offset)); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>Every one-shot played, in order, with its volume.</summary>
        public readonly List<(AudioClip clip, float volume)> oneShots = new List<(AudioClip, float)>();
        /// <summary>
        /// isPlaying stays true until Stop, because no clip ever plays to its end here as it does
        /// in Unity.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c, float volumeScale) { oneShots.Add((c, volumeScale)); }
    }

    public class Shader : Object
    {
        static readonly string[] known = { "Standard", "Legacy Shaders/Diffuse", "Diffuse", "Unlit/Color" };
        public static Shader Find(string name) => Array.IndexOf(known, name) >= 0 ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Held apart from the property table, so SetColor on _Color leaves it unchanged, whereas
        /// in Unity color and _Color are one value.
        /// </summary>
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Only these two names on Standard answer true here, whereas Unity answers true for every
        /// property the shader declares, _Color included.
        /// </summary>
        public bool HasProperty(string name) => shader != null && shader.name == "Standard" && (name == "_Glossiness" || name == "_EmissionColor");
        public void SetFloat(string name, float v) { props[name] = v; }
        public void SetColor(string name, Color c) { props[name] = c; }
        public void EnableKeyword(string k) { keywords.Add(k); }
    }

    public class Mesh : Object { }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
    public class Renderer : Component { public Material sharedMaterial { get; set; } }
    public class MeshRenderer : Renderer { }

    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }
    public class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }
        public float bounciness { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
        public float dynamicFriction { get; set; }
        public float staticFriction { get; set; }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct RaycastHit { public Vector3 point; }

    public static class Physics
    {
        /// <summary>The stand-in has no colliding world: a ray finds no ground.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hit = default;
            return false;
        }
    }
}
