// Stand-in for the Unity engine: Camera, projection between the world and Unity screen coordinates (bottom-left origin).
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;

        public int pixelWidth { get { return Engine.ScreenWidth; } }
        public int pixelHeight { get { return Engine.ScreenHeight; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Live<Camera>())
                {
                    if (c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The stand-in draws nothing, so a forced render has no output.
        public void Render()
        {
        }

        // Half the view's height at the given distance in front of the camera.
        float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        }

        // Screen x, y in pixels and z as the distance along the camera's forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            float nx = local.x / (h * aspect), ny = local.y / h;
            return new Vector3((nx + 1f) / 2f * pixelWidth, (ny + 1f) / 2f * pixelHeight, local.z);
        }

        // The world point at screen x, y that lies position.z in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            float nx = position.x / pixelWidth * 2f - 1f, ny = position.y / pixelHeight * 2f - 1f;
            Vector3 local = new Vector3(nx * h * aspect, ny * h, position.z);
            return transform.position + transform.rotation * local;
        }

        // From the near plane through the screen point: along forward when orthographic, from the eye otherwise.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 start = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : start - transform.position;
            return new Ray(start, dir);
        }
    }
}
