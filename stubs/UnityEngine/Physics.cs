// Stand-in for the engine's (Unity's) 2D physics: bodies and joints hold their values, forces
// change velocities as one step would, Raycast hits edge colliders and OverlapPoint tests boxes
// and circles. Nothing moves, falls or collides by itself: positions and contacts come from the host.
using System.Collections.Generic;

namespace UnityEngine {
    public class Rigidbody2D : Component {
        public Vector2 velocity;
        /// <summary>
        /// inertia stays 1 unless set; Unity derives it from the attached colliders and mass, so
        /// AddTorque gives a different spin here.
        /// </summary>
        public float angularVelocity, mass = 1, drag, angularDrag = 0.05f, inertia = 1, gravityScale = 1;
        public bool fixedAngle, isKinematic;
        float unwrapped;

        public Vector2 position {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }
        // Kept unwrapped, as the engine keeps it: a flip to 250 degrees reads 250, not -110.
        public float rotation {
            get {
                float z = transform.eulerAngles.z;
                return Mathf.Abs(Mathf.DeltaAngle(unwrapped, z)) < 0.01f ? unwrapped : z;
            }
            set { unwrapped = value; transform.rotation = Quaternion.Euler(0, 0, value); }
        }
        public void AddForce(Vector2 force) { velocity += force / mass * Time.fixedDeltaTime; }
        public void AddTorque(float torque) { angularVelocity += torque / inertia * Time.fixedDeltaTime * Mathf.Rad2Deg; }
    }

    public class Collider2D : Behaviour {
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual bool Overlaps(Vector2 p) => false;
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;
        /// <summary>
        /// The radius is scaled by the x scale only; Unity scales a circle collider's radius by the
        /// larger of the x and y scales.
        /// </summary>
        internal override bool Overlaps(Vector2 p) => Vector2.Distance(p, transform.position) <= radius * Mathf.Abs(transform.lossyScale.x);
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        public Bounds bounds {
            // This box is axis-aligned and ignores rotation, so OverlapPoint tests a rotated box
            // as if it were unrotated; Unity tests the rotated shape, and its bounds enclose that
            // shape.
            get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y), 0)); }
        }
        internal override bool Overlaps(Vector2 p) => bounds.Contains(p);
    }

    public class PolygonCollider2D : Collider2D { }

    public class EdgeCollider2D : Collider2D {
        Vector2[] _points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        // A copy each way, as in the engine.
        public Vector2[] points { get { return (Vector2[])_points.Clone(); } set { _points = (Vector2[])value.Clone(); } }
        internal override void OnCloned() { _points = (Vector2[])_points.Clone(); }
    }

    public struct ContactPoint2D {
        public Vector2 point, normal;
    }

    // Filled by the host: collider and gameObject are the other side, otherRigidbody the receiver's own body.
    public class Collision2D {
        public Collider2D collider;
        public Rigidbody2D otherRigidbody;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D {
        public Vector2 point, normal;
        public float distance;
        public Collider2D collider;
    }

    public static class Physics2D {
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        public static void IgnoreCollision(Collider2D a, Collider2D b) { ignored.Add((a, b)); ignored.Add((b, a)); }
        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignored.Contains((a, b));

        static IEnumerable<T> All<T>() where T : Collider2D {
            foreach (GameObject go in Engine.objects.ToArray())
                if (go && go.activeInHierarchy)
                    foreach (T c in go.GetComponents<T>()) if (c.enabled) yield return c;
        }

        public static Collider2D OverlapPoint(Vector2 point) {
            foreach (Collider2D c in All<Collider2D>()) if (c.Overlaps(point)) return c;
            return null;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity, ~4);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            var best = new RaycastHit2D { distance = distance };
            Vector2 d = direction.normalized;
            foreach (EdgeCollider2D e in All<EdgeCollider2D>()) {
                if ((layerMask & 1 << e.gameObject.layer) == 0) continue;
                Vector2[] p = e.points;
                for (int i = 0; i + 1 < p.Length; i++) {
                    Vector2 a = e.transform.TransformPoint(p[i]), b = e.transform.TransformPoint(p[i + 1]);
                    Vector2 s = b - a;
                    float den = d.x * s.y - d.y * s.x;
                    if (Mathf.Abs(den) < 1e-7f) continue;
                    Vector2 ao = a - origin;
                    float t = (ao.x * s.y - ao.y * s.x) / den, u = (ao.x * d.y - ao.y * d.x) / den;
                    if (t < 0 || t > best.distance || u < 0 || u > 1) continue;
                    Vector2 n = new Vector2(-s.y, s.x).normalized;
                    if (Vector2.Dot(n, d) > 0) n = -n;
                    best = new RaycastHit2D { point = origin + d * t, normal = n, distance = t, collider = e };
                }
            }
            return best.collider == null ? new RaycastHit2D() : best;
        }
    }

    public class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;
        public float breakForce = float.PositiveInfinity;
        public bool enableCollision;
    }

    public class AnchoredJoint2D : Joint2D {
        public Vector2 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class DistanceJoint2D : AnchoredJoint2D {
        public float distance = 1;
        public bool autoConfigureDistance = true, maxDistanceOnly;
    }

    public class SpringJoint2D : AnchoredJoint2D {
        public float distance = 1, frequency = 1, dampingRatio;
    }

    public struct JointAngleLimits2D {
        public float min, max;
    }

    public class HingeJoint2D : AnchoredJoint2D {
        public JointAngleLimits2D limits;
    }

    public struct JointSuspension2D {
        public float frequency, dampingRatio, angle;
    }

    public class WheelJoint2D : AnchoredJoint2D {
        public JointSuspension2D suspension;
    }
}
