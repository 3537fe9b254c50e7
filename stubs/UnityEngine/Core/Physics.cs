// Stand-in for the Unity engine's colliders, Physics and Camera: raycasts against collider bounds and the terrain
// as the ground plane, bodies moved by velocity and gravity, trigger and collision messages on overlap, mouse
// messages, a simple camera projection.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool enabledFlag = true;
        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
        public bool isTrigger;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one)); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// The box ignores the object's rotation in this stub, while Unity's bounds is the
        /// world-aligned box that encloses the rotated collider, so a turned object's box can
        /// differ from Unity's.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Abs(Vector3.Scale(transform.lossyScale, size))); } }
        internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds { get { Vector3 s = transform.lossyScale; float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); return new Bounds(transform.TransformPoint(center), Vector3.one * 2 * r); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), BoxCollider.Abs(Vector3.Scale(transform.lossyScale, new Vector3(radius * 2, height, radius * 2)))); } }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        internal Transform ground;
        public Transform transform { get { return collider != null ? collider.transform : ground; } }
        public GameObject gameObject { get { return transform.gameObject; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static GameObject hovered;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { return Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray.origin, ray.direction, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, DefaultRaycastLayers); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                // As the engine: a collider the ray starts inside is not detected.
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || c.bounds.Contains(origin)) continue;
                float d;
                // Every hit reports Vector3.up as its normal in this stub, while Unity gives the
                // normal of the surface struck.
                if (Intersect(c.bounds, origin, dir, out d) && d <= best) { best = d; found = true; hit = Hit(c.transform, c, origin + dir * d, d, Vector3.up); }
            }
            foreach (Terrain t in Object.FindObjectsOfType<Terrain>())
            {
                if ((layerMask & (1 << t.gameObject.layer)) == 0 || Mathf.Abs(dir.y) < 1e-6f) continue;
                // The terrain is taken as a flat plane at its transform's height, whether or not
                // it has a collider; Unity casts against its heightmap through its
                // TerrainCollider.
                float d = (t.transform.position.y - origin.y) / dir.y;
                if (d >= 0 && d <= best) { best = d; found = true; hit = Hit(t.transform, t.GetComponent<Collider>(), origin + dir * d, d, Vector3.up); }
            }
            return found;
        }

        static RaycastHit Hit(Transform t, Collider c, Vector3 point, float d, Vector3 normal)
        {
            return new RaycastHit { transform = t, collider = c, point = point, distance = d, normal = normal };
        }

        static readonly Dictionary<System.Type, bool> listeners = new Dictionary<System.Type, bool>();

        // Whether any script on the object takes trigger or collision messages.
        static bool Listens(GameObject go)
        {
            foreach (Component c in go.components)
            {
                bool has;
                System.Type t = c.GetType();
                if (!listeners.TryGetValue(t, out has))
                {
                    // Up the class hierarchy, private ones too (a private GetMethod sees only the type's own).
                    for (System.Type b = t; b != null && !has; b = b.BaseType)
                        has = b.GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null
                            || b.GetMethod("OnCollisionEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null;
                    listeners[t] = has;
                }
                if (has) return true;
            }
            return false;
        }

        // Slab test of a ray against an axis-aligned box.
        static bool Intersect(Bounds b, Vector3 o, Vector3 d, out float dist)
        {
            float tmin = 0, tmax = float.MaxValue;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Mathf.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) { dist = 0; return false; } continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) { dist = 0; return false; }
            }
            dist = tmin;
            return true;
        }

        // Bodies that are not kinematic move by their velocity and gravity. One whose enabled collider meets another on
        // the way stops at it (a trigger is passed through), and the overlap below sends the messages; the terrain, the
        // ground plane, stops a body, and one with an enabled collider is told of it as a collision.
        static void Move()
        {
            Terrain terrain = Object.FindObjectOfType<Terrain>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                if (body.useGravity) body.velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
                Vector3 move = body.velocity * Time.deltaTime;
                float length = move.magnitude, at = length;
                if (length < 1e-6f) continue;
                Collider own = body.GetComponent<Collider>(), met = null;
                Vector3 from = own != null ? own.bounds.center : body.transform.position;
                if (own != null && own.enabled)
                    foreach (Collider c in Object.FindObjectsOfType<Collider>())
                    {
                        Bounds reach = new Bounds(c.bounds.center, c.bounds.size + own.bounds.size);
                        float d;
                        if (c.enabled && c != own && !c.transform.IsChildOf(body.transform) && !reach.Contains(from) && Intersect(reach, from, move / length, out d) && d < at) { at = d; met = c; }
                    }
                bool landed = terrain != null && move.y < 0 && from.y >= terrain.transform.position.y && (terrain.transform.position.y - from.y) / (move.y / length) < at;
                if (landed) { at = (terrain.transform.position.y - from.y) / (move.y / length); met = null; }
                body.transform.position += move / length * at;
                // A blocked body stops dead in this stub, whereas Unity resolves the contact with
                // bounce and friction and keeps the motion that slides along the surface.
                if (met != null && !met.isTrigger && !own.isTrigger || landed) body.velocity = Vector3.zero;
                if (landed && own != null && own.enabled) Engine.SendToObject(body.gameObject, "OnCollisionEnter", new Collision { ground = terrain.transform });
            }
        }

        // Trigger and collision messages when bounds start to overlap; mouse messages for the object under the pointer.
        internal static void Step()
        {
            Move();
            Collider[] all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            bool[] listens = all.Select(c => Listens(c.gameObject)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!listens[i] && !listens[j] || !bounds[i].Intersects(bounds[j])) continue;
                    if (a.transform.root == b.transform.root && (a.isTrigger == b.isTrigger)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    // Messages go to any two overlapping enabled colliders, with or without a
                    // Rigidbody, and only when the overlap starts; Unity needs a Rigidbody on one
                    // of them and also sends Stay and Exit messages.
                    if (a.isTrigger || b.isTrigger)
                    {
                        Engine.SendToObject(a.gameObject, "OnTriggerEnter", b);
                        Engine.SendToObject(b.gameObject, "OnTriggerEnter", a);
                    }
                    else
                    {
                        Engine.SendToObject(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                        Engine.SendToObject(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
                    }
                }
            touching = now;

            Camera cam = Camera.main;
            GameObject under = null;
            RaycastHit hit;
            if (cam != null && !EventSystems.EventSystem.current.IsPointerOverGameObject()
                && Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, DefaultRaycastLayers) && hit.collider != null)
                under = hit.collider.gameObject;
            if (hovered != under)
            {
                if (hovered) Engine.SendToObject(hovered, "OnMouseExit", null);
                if (under) Engine.SendToObject(under, "OnMouseEnter", null);
                hovered = under;
            }
            if (under) Engine.SendToObject(under, "OnMouseOver", null);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        // As Unity: the first enabled camera tagged MainCamera (an interior camera while the main one is off).
        public static Camera main { get { foreach (var tagged in GameObject.FindGameObjectsWithTag("MainCamera")) { var c = tagged.GetComponent<Camera>(); if (c != null && c.enabled) return c; } return null; } }
        /// <summary>
        /// Unity's Camera.current is the camera rendering at that moment and null outside
        /// rendering; this stub always gives Camera.main.
        /// </summary>
        public static Camera current { get { return main; } }
        float Focal { get { return Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            return new Vector3(Screen.width / 2f + p.x / z * Focal, Screen.height / 2f + p.y / z * Focal, p.z);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            Vector3 local = new Vector3(screen.x - Screen.width / 2f, screen.y - Screen.height / 2f, Focal);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
