// Stand-in for UnityEngine: Camera (projection maths only), GeometryUtility (frustum planes), Light.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Color backgroundColor = Color.black;

        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (!c.enabled)
                        continue;
                    if (c.tag == "MainCamera")
                        return c;
                    first = first ?? c;
                }
                return first;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = transform.InverseTransformPoint(position);
            Vector3 s = transform.lossyScale;
            v = Vector3.Scale(v, s);
            float x, y;
            if (orthographic)
            {
                x = v.x / (orthographicSize * aspect);
                y = v.y / orthographicSize;
            }
            else
            {
                float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                x = v.x / (v.z * t * aspect);
                y = v.y / (v.z * t);
            }
            return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, v.z);
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
            float vh = (float)Math.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f), hh = vh * camera.aspect;
            if (camera.orthographic)
            {
                float h = camera.orthographicSize, w = h * camera.aspect;
                return new[]
                {
                    new Plane(r, p - r * w), new Plane(-r, p + r * w), new Plane(u, p - u * h), new Plane(-u, p + u * h),
                    new Plane(f, p + f * camera.nearClipPlane), new Plane(-f, p + f * camera.farClipPlane)
                };
            }
            return new[]
            {
                new Plane(Vector3.Cross(u, f - r * hh), p),
                new Plane(Vector3.Cross(f + r * hh, u), p),
                new Plane(Vector3.Cross(f - u * vh, r), p),
                new Plane(Vector3.Cross(r, f + u * vh), p),
                new Plane(f, p + f * camera.nearClipPlane),
                new Plane(-f, p + f * camera.farClipPlane)
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal, c = bounds.center, e = bounds.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (pl.GetDistanceToPoint(c) + r < 0f)
                    return false;
            }
            return true;
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }
}
