// Stand-in for the Unity engine, which these machines lack: not Unity, only the members that the game's scripts
// and the example's host call, doing the work in one process: the transform hierarchy, cloning, ray casts against
// box colliders, rigidbody motion, timed destroys, the input of the current step and the player loop that runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        /// <summary>
        /// For an index other than 0 or 1 this stub gives z, whereas Unity throws for an index
        /// outside 0 to 2.
        /// </summary>
        public float this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : z; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Math.PI / 360;
            float s = (float)Math.Sin(half) / axis.magnitude;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            LayerMask mask;
            mask.value = value;
            return mask;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
    }

    /// <summary>
    /// Unlike Unity, where Time.deltaTime gives the frame's time in Update, this stays at 0.02 even
    /// when PlayerLoop.frameTime is set to something else.
    /// </summary>
    public static class Time
    {
        // the player loop's fixed step
        public const float deltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    // The host gives the axes and the buttons pressed for the current step; axes not given are 0.
    public static class Input
    {
        public static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static HashSet<string> buttonsDown = new HashSet<string>();

        /// <summary>
        /// An axis the host has not set reads 0 here, whereas Unity throws for an axis missing from
        /// its input settings; values come back exactly as given, without the sensitivity and
        /// gravity smoothing that Unity can apply.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return buttonsDown.Contains(buttonName);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttonsDown.Contains("mouse" + button);
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        // as in Unity, a destroyed object counts as false
        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Only the components of the original are copied, not its child transforms, whereas Unity
        /// clones the whole hierarchy; an original that is not a GameObject fails the cast here,
        /// whereas Unity accepts any Object.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = (GameObject)original;
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.layer = source.layer;
            foreach (Component component in source.components)
            {
                component.CloneTo(clone);
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        // t seconds after the start of the fixed step that calls it, at the end of a step
        public static void Destroy(Object obj, float t)
        {
            PlayerLoop.destroys.Add(new KeyValuePair<double, Object>(PlayerLoop.fixedTime + t, obj));
        }

        internal virtual void Kill()
        {
            destroyed = true;
        }
    }

    public class GameObject : Object
    {
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            PlayerLoop.scene.Add(this);
        }

        /// <summary>
        /// The Transform is kept outside the component list, so GetComponent&lt;Transform&gt;()
        /// gives null here, whereas Unity returns the object's transform.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name)
        {
            return PlayerLoop.scene.Find(g => g.name == name);
        }

        internal override void Kill()
        {
            base.Kill();
            PlayerLoop.scene.Remove(this);
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Kill();
            }
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CloneTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.started = false;
            owner.components.Add(copy);
            return copy;
        }
    }

    // A child keeps its local pose and moves and turns with its parent; scale is not kept.
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }

        // a direct child by name
        public Transform Find(string childName)
        {
            return children.Find(c => c.gameObject.name == childName);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Unlike Unity's Rigidbody, this one applies no gravity, drag or collision: the player loop
    /// only adds velocity times the fixed step to the position.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        // hits the box colliders on the mask's layers, each box lying along the world's axes
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            direction = direction * (1 / direction.magnitude);
            foreach (GameObject g in PlayerLoop.scene)
            {
                BoxCollider box = g.GetComponent<BoxCollider>();
                if (box != null && (layerMask & (1 << g.layer)) != 0 && Distance(box, origin, direction) <= maxDistance)
                {
                    return true;
                }
            }
            return false;
        }

        // how far along the ray it enters the box, or infinity; a ray that starts inside the box does not hit it
        static float Distance(BoxCollider box, Vector3 origin, Vector3 direction)
        {
            Vector3 min = box.transform.position + box.center - box.size * 0.5f;
            Vector3 max = min + box.size;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (direction[i] != 0)
                {
                    float a = (min[i] - origin[i]) / direction[i];
                    float b = (max[i] - origin[i]) / direction[i];
                    enter = Math.Max(enter, Math.Min(a, b));
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                else if (origin[i] < min[i] || origin[i] > max[i])
                {
                    return float.PositiveInfinity;
                }
            }
            return enter >= 0 && enter <= exit ? enter : float.PositiveInfinity;
        }
    }

    // The engine's player loop, a frame a step: Start once for each behaviour, then FixedUpdate and rigidbody motion
    // for each fixed step that the frame's time has passed, Update, due destroys and LateUpdate. An exception thrown
    // by a script callback is logged and the loop goes on.
    public static class PlayerLoop
    {
        public static List<GameObject> scene = new List<GameObject>();
        internal static List<KeyValuePair<double, Object>> destroys = new List<KeyValuePair<double, Object>>();
        internal static double time;
        internal static double fixedTime;

        // the host's frame time; by default a frame a fixed step
        public static float frameTime = Time.deltaTime;

        // a new scene: nothing in it, no destroy due, no input and nothing spawned
        public static void Reset()
        {
            scene.Clear();
            destroys.Clear();
            time = 0;
            fixedTime = 0;
            frameTime = Time.deltaTime;
            Input.axes.Clear();
            Input.buttonsDown.Clear();
            Networking.NetworkServer.spawned.Clear();
        }

        // takes a GameObject out of the scene to serve as a prefab
        public static GameObject Prefab(GameObject g)
        {
            scene.Remove(g);
            return g;
        }

        public static void Step()
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            time += frameTime;
            for (; fixedTime + Time.deltaTime <= time + 1e-6; fixedTime += Time.deltaTime)
            {
                foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
                {
                    Call(behaviour, "FixedUpdate");
                }
                foreach (Rigidbody body in Live<Rigidbody>())
                {
                    body.transform.position += body.velocity * Time.deltaTime;
                }
            }
            // A behaviour created by an earlier callback in this step gets Update or LateUpdate
            // here before its Start, which runs only at the top of the next step; Unity calls
            // Start before a behaviour's first Update.
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                Call(behaviour, "Update");
            }
            foreach (KeyValuePair<double, Object> due in destroys.Where(d => d.Key <= time + 1e-6).ToList())
            {
                destroys.Remove(due);
                due.Value.Kill();
            }
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                Call(behaviour, "LateUpdate");
            }
        }

        static IEnumerable<T> Live<T>() where T : Component
        {
            foreach (GameObject g in scene.ToList())
            {
                foreach (T component in g.components.OfType<T>().ToList())
                {
                    if (g && component)
                    {
                        yield return component;
                    }
                }
            }
        }

        static void Call(MonoBehaviour behaviour, string callback)
        {
            MethodInfo method = behaviour.GetType().GetMethod(callback, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
