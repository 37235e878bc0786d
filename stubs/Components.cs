// Stand-in for the Unity engine: camera, sound, line and trail renderers, materials and the UI image.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// Fixed at 1920 by 1080 here, where Unity uses the real screen. ScreenToWorldPoint always
        /// does orthographic maths, whatever the projection.
        /// </summary>
        public int pixelWidth = 1920, pixelHeight = 1080;

        // Screen pixels around the camera's position, orthographicSize world units to half the height.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float scale = 2 * orthographicSize / pixelHeight;
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - pixelWidth / 2f) * scale, at.y + (position.y - pixelHeight / 2f) * scale, at.z + position.z);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public List<AudioClip> played = new List<AudioClip>();

        /// <summary>
        /// Only records the clip here; Unity plays it.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => played.Add(clip);
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class TrailRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth;
        public Color startColor, endColor;
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        float _fillAmount = 1f;

        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }
}
