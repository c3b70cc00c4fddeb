// Stand-in for Unity's Camera, Canvas and Projector (UnityEngine): settings are stored, nothing is
// drawn. A camera's screen and viewport conversions are worked out for real from its transform
// and its perspective or orthographic projection, over the screen (or its target texture).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        private const float NearClipPlane = 0.3f;

        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                        return camera;
                }
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        private float Aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        /// <summary>Half the view's height at that depth.</summary>
        private float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0) * depth;
        }

        /// <summary>A screen point (pixels; z is the depth in front of the camera) in camera space.</summary>
        private Vector3 ScreenToLocal(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z);
            float x = (pixelWidth > 0 ? position.x / pixelWidth : 0.5f) * 2f - 1f;
            float y = (pixelHeight > 0 ? position.y / pixelHeight : 0.5f) * 2f - 1f;
            return new Vector3(x * halfHeight * Aspect, y * halfHeight, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.TransformDirection(ScreenToLocal(position));
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, NearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        /// <summary>(0, 0) is the bottom left of the view, (1, 1) the top right; z is the depth.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformDirection(position - transform.position);
            float halfHeight = HalfHeight(local.z);
            return new Vector3(local.x / (halfHeight * Aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class Projector : Behaviour
    {
        public float aspectRatio { get; set; } = 1f;

        public float farClipPlane { get; set; } = 100f;

        public float orthographicSize { get; set; } = 10f;
    }
}
