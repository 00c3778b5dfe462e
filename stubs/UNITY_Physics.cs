// Stand-in for Unity's physics (UnityEngine): box and sphere colliders, ray casts, and the trigger
// and collision messages sent after each step's FixedUpdates. Bodies move only where the scripts
// move them; nothing falls, bounces or pushes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { Ignore, Collide }

public struct RaycastHit {
    public Vector3 point;
    public float distance;
    public Collider collider;
}

public struct ContactPoint {
    public Vector3 point;
}

public class Collision {
    private readonly ContactPoint contact;

    internal Collision(Vector3 point) {
        contact = new ContactPoint { point = point };
    }

    public ContactPoint GetContact(int index) {
        return contact;
    }
}

public class Rigidbody : Component {
    public void MovePosition(Vector3 position) {
        transform.position = position;
    }
}

public abstract class Collider : Component {
    public bool enabled = true;
    public bool isTrigger;
    public Vector3 center;

    internal Vector3 Center => transform.TransformPoint(center);

    // A point inside is its own closest point, unless the point on the surface is asked for.
    internal abstract Vector3 ClosestPoint(Vector3 point, bool onSurface = false);

    // The distance along the ray to where it enters, or -1 when it misses.
    internal abstract float Raycast(Ray ray, bool hitBackfaces);
}

public class SphereCollider : Collider {
    public float radius = 0.5f;

    internal float Radius {
        get {
            Vector3 s = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    internal override Vector3 ClosestPoint(Vector3 point, bool onSurface = false) {
        Vector3 d = point - Center;
        return d.magnitude <= Radius && !onSurface ? point : Center + d.normalized * Radius;
    }

    internal override float Raycast(Ray ray, bool hitBackfaces) {
        Vector3 oc = ray.origin - Center;
        float b = Vector3.Dot(oc, ray.direction), c = Vector3.Dot(oc, oc) - Radius * Radius, disc = b * b - c;
        if (disc < 0)
            return -1;
        if (c <= 0)
            return hitBackfaces ? -b + System.MathF.Sqrt(disc) : -1;
        float t = -b - System.MathF.Sqrt(disc);
        return t >= 0 ? t : -1;
    }
}

// A box turns with its transform and is sized by its scale.
public class BoxCollider : Collider {
    public Vector3 size = Vector3.one;

    internal Vector3 HalfSize => Vector3.Scale(size, transform.lossyScale) * 0.5f;

    internal Vector3[] Axes => new[] { transform.rotation * new Vector3(1, 0, 0), transform.rotation * Vector3.up, transform.rotation * Vector3.forward };

    internal override Vector3 ClosestPoint(Vector3 point, bool onSurface = false) {
        Vector3 local = Quaternion.Inverse(transform.rotation) * (point - Center), half = HalfSize;
        int nearestFace = 0;
        float least = float.MaxValue;
        for (int i = 0; i < 3; i++) {
            float h = Mathf.Abs(half[i]);
            if (h - Mathf.Abs(local[i]) < least) {
                least = h - Mathf.Abs(local[i]);
                nearestFace = i;
            }
            local[i] = Mathf.Clamp(local[i], -h, h);
        }
        // A point inside goes out through the nearest face.
        if (onSurface && least >= 0)
            local[nearestFace] = local[nearestFace] < 0 ? -Mathf.Abs(half[nearestFace]) : Mathf.Abs(half[nearestFace]);
        return Center + transform.rotation * local;
    }

    internal override float Raycast(Ray ray, bool hitBackfaces) {
        Quaternion toLocal = Quaternion.Inverse(transform.rotation);
        Vector3 o = toLocal * (ray.origin - Center), d = toLocal * ray.direction, half = HalfSize;
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        for (int i = 0; i < 3; i++) {
            float h = Mathf.Abs(half[i]);
            if (Mathf.Abs(d[i]) < 1e-7f) {
                if (Mathf.Abs(o[i]) > h)
                    return -1;
                continue;
            }
            float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
        }
        if (near > far || far < 0)
            return -1;
        if (near < 0)
            return hitBackfaces ? far : -1;
        return near;
    }
}

public static class Physics {
    // When false, a ray that starts inside a collider does not hit it; when true, it hits it where it leaves.
    public static bool queriesHitBackfaces;
    internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    private static List<Collider> Colliders() {
        return Engine.Live().SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled).ToList();
    }

    public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
        List<RaycastHit> hits = new List<RaycastHit>();
        foreach (Collider c in Colliders()) {
            if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && queryTriggerInteraction != QueryTriggerInteraction.Collide))
                continue;
            float t = c.Raycast(ray, queriesHitBackfaces);
            if (t >= 0 && t <= maxDistance)
                hits.Add(new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = c });
        }
        return hits.ToArray();
    }

    private static bool Overlap(Collider a, Collider b) {
        if (a is SphereCollider s)
            return (b.ClosestPoint(s.Center) - s.Center).magnitude <= s.Radius;
        if (b is SphereCollider)
            return Overlap(b, a);
        // Two boxes: separated when some axis of either box, or a cross of two, parts them.
        BoxCollider p = (BoxCollider)a, q = (BoxCollider)b;
        Vector3[] pAxes = p.Axes, qAxes = q.Axes;
        Vector3 pHalf = p.HalfSize, qHalf = q.HalfSize, between = q.Center - p.Center;
        return pAxes.Concat(qAxes).Concat(pAxes.SelectMany(u => qAxes.Select(v => Vector3.Cross(u, v))))
            .Where(axis => axis.magnitude > 1e-4f)
            .All(axis => Mathf.Abs(Vector3.Dot(between, axis)) <= Extent(pAxes, pHalf, axis) + Extent(qAxes, qHalf, axis));
    }

    // How far a box reaches along the axis from its center.
    private static float Extent(Vector3[] axes, Vector3 half, Vector3 axis) {
        return Enumerable.Range(0, 3).Sum(i => Mathf.Abs(Vector3.Dot(axes[i] * half[i], axis)));
    }

    // After each step's FixedUpdates: trigger enter and exit (none for a collider that is gone or
    // switched off), and collision enter then stay
    // where two solid colliders touch and one of them has a Rigidbody.
    internal static void Simulate() {
        List<Collider> colliders = Colliders();
        HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
        for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
                if (Overlap(colliders[i], colliders[j]))
                    now.Add((colliders[i], colliders[j]));
        foreach ((Collider a, Collider b) in now) {
            bool before = touching.Contains((a, b));
            if (a.isTrigger || b.isTrigger) {
                if (!before)
                    Send(a, b, "OnTriggerEnter", a, b);
            } else if (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null) {
                Collision collision = new Collision(a is SphereCollider ? b.ClosestPoint(a.Center, true) : a.ClosestPoint(b.Center, true));
                Send(a, b, before ? "OnCollisionStay" : "OnCollisionEnter", collision, collision);
            }
        }
        foreach ((Collider a, Collider b) in touching)
            if (!now.Contains((a, b)) && (a.isTrigger || b.isTrigger) && colliders.Contains(a) && colliders.Contains(b))
                Send(a, b, "OnTriggerExit", a, b);
        touching = now;
    }

    // Each object's scripts get the argument that tells of the other.
    private static void Send(Collider a, Collider b, string message, object forB, object forA) {
        foreach ((Collider to, object arg) in new[] { (a, forA), (b, forB) })
            if (to.gameObject.activeInHierarchy)
                foreach (MonoBehaviour script in to.gameObject.components.OfType<MonoBehaviour>().ToList())
                    Engine.Call(script, message, arg);
    }
}
