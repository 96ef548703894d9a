// Stand-in for UnityEngine.Camera, Ray, RaycastHit and Physics: rays are plain math and hit nothing (no physics world).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first active and enabled camera.
        public static Camera main => FindObjectsOfType<Camera>(false).FirstOrDefault(c => c.enabled);

        // A ray from the camera through the screen point, for a perspective camera filling the screen.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            float aspect = (float)Screen.width / Screen.height;
            float x = (2f * pos.x / Screen.width - 1f) * tanHalf * aspect;
            float y = (2f * pos.y / Screen.height - 1f) * tanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }
}
