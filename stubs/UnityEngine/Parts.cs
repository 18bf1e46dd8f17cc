// Stand-in for the Unity engine's camera, rendering and sound parts: a plain replacement written
// from the game's calls. Nothing is drawn or played; each part holds its state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Orthographic: its view is its position +- orthographicSize x aspect across and +- orthographicSize up.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The enabled camera on the object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Engine.components.OfType<Camera>().FirstOrDefault(c => Engine.IsLive(c) && c.enabled && c.tag == "MainCamera"); }
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3((p.x - c.x + w) / (2 * w) * Screen.width, (p.y - c.y + h) / (2 * h) * Screen.height, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x - w + p.x / Screen.width * 2 * w, c.y - h + p.y / Screen.height * 2 * h, c.z + p.z);
        }

        internal Bounds view { get { return new Bounds(transform.position, new Vector3(2 * orthographicSize * aspect, 2 * orthographicSize, 0)); } }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool ownMaterials;

        /// <summary>Gives this renderer its own copies of its materials, once.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    sharedMaterials = sharedMaterials.Select(m => new Material(m)).ToArray();
                    ownMaterials = true;
                }
                return sharedMaterials;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
        [NonSerialized] bool wasVisible;
        /// <summary>
        /// The box is one unit scaled by lossyScale here, whatever the sprite, while Unity sizes it
        /// from the sprite.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        /// <summary>Sends OnBecameInvisible to objects whose sprite (one unit, scaled) has left the main camera's view.</summary>
        internal static void CheckVisibility()
        {
            Camera cam = Camera.main;
            foreach (SpriteRenderer r in Engine.components.OfType<SpriteRenderer>().Where(Engine.IsLive).ToArray())
            {
                bool visible = cam != null && cam.view.Intersects(r.bounds);
                if (r.wasVisible && !visible) { Engine.SendAll(r.gameObject, "OnBecameInvisible", null); }
                r.wasVisible = visible;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; colors = new Dictionary<string, Color>(source.colors); }

        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.black; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class ParticleSystem : Component
    {
        public float emissionRate;
        public int maxParticles = 1000;
        public int particleCount;
        public bool isPlaying;

        /// <summary>
        /// The count only rises, never capped by maxParticles, while in Unity particles die and the
        /// count stays within maxParticles.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Play() { isPlaying = true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public bool isPlaying;

        /// <summary>
        /// isPlaying stays true once set here, unlike Unity, where it falls back to false when the
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        /// <summary>
        /// Plays nothing, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
        public static void PlayClipAtPoint(AudioClip oneShot, Vector3 position) { }
    }

    public class Animator : Behaviour { }
}
