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

        /// <summary>The box's centre and half edges, turned and scaled with its object.</summary>
        internal Vector3[] Box()
        {
            Vector3 half = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            Quaternion r = transform.rotation;
            return new[] { Centre, r * new Vector3(half.x, 0, 0), r * new Vector3(0, half.y, 0), r * new Vector3(0, 0, half.z) };
        }

        /// <summary>Whether two boxes overlap: no separating axis among their faces and edges.</summary>
        internal static bool Overlap(Vector3[] a, Vector3[] b)
        {
            var axes = new List<Vector3> { a[1], a[2], a[3], b[1], b[2], b[3] };
            for (int i = 1; i < 4; i++)
            {
                for (int j = 1; j < 4; j++)
                {
                    axes.Add(new Vector3(a[i].y * b[j].z - a[i].z * b[j].y, a[i].z * b[j].x - a[i].x * b[j].z, a[i].x * b[j].y - a[i].y * b[j].x));
                }
            }
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude > 1e-6f && Math.Abs(Vector3.Dot(b[0] - a[0], axis)) > Reach(a, axis) + Reach(b, axis))
                {
                    return false;
                }
            }
            return true;
        }

        static float Reach(Vector3[] box, Vector3 axis)
        {
            return Math.Abs(Vector3.Dot(box[1], axis)) + Math.Abs(Vector3.Dot(box[2], axis)) + Math.Abs(Vector3.Dot(box[3], axis));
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
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (var box in Colliders())
            {
                float t = box.Intersect(origin, d);
                // A ray that starts inside a box hits it here at distance 0. Unity's Raycast does
                // not detect a collider that contains the ray's origin.
                if (t >= 0f && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = box };
                }
            }
            return hitInfo.collider != null;
        }

        static List<BoxCollider> Colliders()
        {
            return Host.Active<BoxCollider>().FindAll(collider => collider.enabled);
        }

        /// <summary>Calls OnCollisionEnter on a body's object for each collider it starts to overlap.</summary>
        internal static void Step()
        {
            List<BoxCollider> colliders = null;
            List<Vector3[]> boxes = null;
            foreach (var body in Host.Active<Rigidbody>())
            {
                var own = body.GetComponent<BoxCollider>();
                if (own == null || !own.Live)
                {
                    continue;
                }
                if (colliders == null)
                {
                    colliders = Colliders();
                    boxes = colliders.ConvertAll(box => box.Box());
                }
                Vector3[] mine = own.Box();
                for (int i = 0; i < colliders.Count; i++)
                {
                    if (colliders[i].gameObject == body.gameObject || !BoxCollider.Overlap(mine, boxes[i]))
                    {
                        body.touching.Remove(colliders[i]);
                    }
                    else if (body.touching.Add(colliders[i]))
                    {
                        // Only the body's object gets OnCollisionEnter in this stub. Unity also
                        // sends it to the other collider's object, and Step sends no
                        // OnCollisionStay or OnCollisionExit.
                        Host.Send(body.gameObject, "OnCollisionEnter", new Collision { collider = colliders[i] });
                    }
                }
            }
        }
    }
}
