// Stand-in for Unity's physics: box colliders turned and scaled with their objects, the nearest
// hit of a ray, and OnCollisionEnter when a body first overlaps another collider. No forces.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        /// <summary>Distance along the ray to the box, or -1 when it is missed.</summary>
        internal float Intersect(Vector3 origin, Vector3 direction)
        {
            Quaternion toLocal = Quaternion.Inverse(transform.rotation);
            Vector3 scale = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            Vector3 o = toLocal * (origin - Centre);
            Vector3 d = toLocal * direction;
            float near = 0f, far = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { scale.x, scale.y, scale.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (Math.Abs(os[i]) > hs[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : -1f;
        }

        internal Vector3 Centre { get { return transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, center); } }

        /// <summary>The world-aligned box around the turned box: (min, max).</summary>
        internal Vector3[] Bounds()
        {
            Vector3 half = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            Quaternion r = transform.rotation;
            Vector3 a = r * new Vector3(half.x, 0, 0), b = r * new Vector3(0, half.y, 0), c = r * new Vector3(0, 0, half.z);
            Vector3 extent = new Vector3(
                Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x),
                Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y),
                Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
            return new[] { Centre - extent, Centre + extent };
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 centerOfMass { get; set; }

        internal readonly HashSet<Collider> touching = new HashSet<Collider>();
    }

    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (var box in Host.Colliders())
            {
                float t = box.Intersect(origin, d);
                if (t >= 0f && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = box, distance = t, point = origin + d * t };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Calls OnCollisionEnter on a body's object for each collider it starts to overlap.</summary>
        internal static void Step()
        {
            List<BoxCollider> colliders = null;
            List<Vector3[]> bounds = null;
            foreach (var body in Host.Bodies())
            {
                var own = body.GetComponent<BoxCollider>();
                if (own == null || !own.Live)
                {
                    continue;
                }
                if (colliders == null)
                {
                    colliders = Host.Colliders();
                    bounds = colliders.ConvertAll(box => box.Bounds());
                }
                Vector3[] mine = own.Bounds();
                for (int i = 0; i < colliders.Count; i++)
                {
                    Vector3[] theirs = bounds[i];
                    bool overlap = colliders[i].gameObject != body.gameObject
                        && mine[0].x <= theirs[1].x && theirs[0].x <= mine[1].x
                        && mine[0].y <= theirs[1].y && theirs[0].y <= mine[1].y
                        && mine[0].z <= theirs[1].z && theirs[0].z <= mine[1].z;
                    if (!overlap)
                    {
                        body.touching.Remove(colliders[i]);
                    }
                    else if (body.touching.Add(colliders[i]))
                    {
                        Host.Send(body.gameObject, "OnCollisionEnter", new Collision { collider = colliders[i] });
                    }
                }
            }
        }
    }
}
