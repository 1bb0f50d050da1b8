// Stand-in of the Unity engine: objects, game objects, components, transforms and MonoBehaviour
// with its messages, coroutines and invokes. The frames are run by Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name { get { return _name; } set { _name = value; } }

        internal bool alive { get { return !destroyed; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

        public override bool Equals(object o) { return ReferenceEquals(this, o); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object o)
        {
            if (!o) return;
            o.pendingDestroy = true;
            Engine.destroyQueue.Add(o);
        }

        public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.gameObjects)
            {
                T found = go.activeInHierarchy ? go.GetComponent<T>() : null;
                if (found != null) return found;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal Transform transformValue;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transformValue = new Transform();
            Attach(transformValue);
            Engine.gameObjects.Add(this);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformValue; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return true;
            }
        }

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            if (c is Transform)
            {
                // A RectTransform replaces the plain Transform, keeping its place in the hierarchy.
                Transform old = transformValue;
                Transform t = c as Transform;
                t.CopyPlace(old);
                components[components.IndexOf(old)] = t;
                t.gameObjectValue = this;
                transformValue = t;
                return c;
            }
            Attach(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.Register(mb);
                if (activeInHierarchy) Engine.Activate(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(transformValue, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeSelfValue) return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T && !c.destroyed) found.Add((T)(object)c);
            }
            foreach (Transform child in t.children) Collect(child, found);
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) Engine.HierarchyActivationChanged(transformValue, isActive);
        }

        /// <summary>
        /// Every primitive here gets a Renderer and a SphereCollider whatever the type, while Unity
        /// gives it a MeshFilter, a MeshRenderer and the collider that fits its shape, such as a
        /// BoxCollider for a cube.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            go.AddComponent<SphereCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue.transformValue; } }
        public override string name { get { return gameObjectValue.name; } set { gameObjectValue.name = value; } }
        public string tag { get { return gameObjectValue.tag; } set { gameObjectValue.tag = value; } }

        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && gameObject.activeInHierarchy && mb.awake)
                {
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal void CopyPlace(Transform old)
        {
            parentValue = old.parentValue;
            children = old.children;
            foreach (Transform child in children) child.parentValue = this;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value); }
        }

        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Vector3 s = lossyScale;
            if (parentValue != null) parentValue.children.Remove(this);
            bool wasActive = gameObject.activeInHierarchy;
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
            localScaleValue = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            position = p;
            rotation = r;
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.HierarchyActivationChanged(this, isActive);
        }

        static float Div(float a, float b) { return Math.Abs(b) < 1e-8f ? a : a / b; }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub, while Unity reorders it among the
            // scene's root objects.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Math.Min(index, parentValue.children.Count), this);
        }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        internal Vector3 lossyScale
        {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set
            {
                if (parentValue == null)
                {
                    localPositionValue = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentValue.rotation) * (value - parentValue.position);
                Vector3 s = parentValue.lossyScale;
                localPositionValue = new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
            }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Rotate(Vector3 eulers) { localRotationValue = localRotationValue * Quaternion.Euler(eulers); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These offsets, anchoredPosition and sizeDelta are plain values with no link between them
        /// or to rect, while in Unity setting one of them moves or resizes the rectangle and
        /// changes the others.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        Rect rectValue = new Rect(0, 0, 100, 100);

        /// <summary>Stretched over the area that is set, less the offsets; set stands for the parent's resize.</summary>
        public Rect rect
        {
            get { return new Rect(rectValue.x + offsetMin.x, rectValue.y + offsetMin.y, rectValue.width - offsetMin.x + offsetMax.x, rectValue.height - offsetMin.y + offsetMax.y); }
            // Unity's rect has no setter; here it is set directly.
            set { rectValue = value; }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForFixedUpdate : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake;
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { value };
            return Begin((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = this, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) Engine.Stop(c);
        }

        internal void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList()) Engine.Stop(c);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, methodName = methodName, time = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName);
        }
    }

    /// <summary>
    /// Object.Instantiate: copies a GameObject with its children and components. References that
    /// point inside the original point inside the copy, as do a copied button's click listeners;
    /// assets and outside objects are shared.
    /// </summary>
    static class Cloner
    {
        public static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a Component can be copied in this stub, since any other Object
            // fails this cast, while Unity's Instantiate copies any Object.
            GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source.transform, null, map);
            copy.name = source.name + "(Clone)";
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
                if (pair.Value is MonoBehaviour) behaviours.Add((MonoBehaviour)pair.Value);
            }
            foreach (MonoBehaviour mb in behaviours) Engine.Register(mb);
            if (copy.activeInHierarchy) Engine.HierarchyActivationChanged(copy.transform, true);
            return map[original];
        }

        static GameObject CopyObjects(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.gameObject.name);
            go.activeSelfValue = false;
            map[source.gameObject] = go;
            foreach (Component c in source.gameObject.components)
            {
                if (c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                if (c is Transform)
                {
                    Transform t = (Transform)cc;
                    go.components[0] = t;
                    t.gameObjectValue = go;
                    go.transformValue = t;
                }
                else
                {
                    go.Attach(cc);
                }
                map[c] = cc;
            }
            Transform tr = go.transformValue;
            tr.parentValue = parent;
            if (parent != null) parent.children.Add(tr);
            go.layer = source.gameObject.layer;
            go.tag = source.gameObject.tag;
            foreach (Transform child in source.children) CopyObjects(child, tr, map);
            go.activeSelfValue = source.gameObject.activeSelfValue;
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in AllFields(from.GetType()))
            {
                bool engineType = f.DeclaringType.Assembly == typeof(Object).Assembly;
                if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (f.Name == "parentValue" || f.Name == "children") continue;
                if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                if (f.IsInitOnly || f.IsNotSerialized) continue;
                f.SetValue(to, Map(f.GetValue(from), map));
            }
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (value is Events.UnityEvent) return ((Events.UnityEvent)value).Copy(o => Map(o, map));
            if (value is Array)
            {
                Array a = (Array)((Array)value).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Map(a.GetValue(i), map), i);
                return a;
            }
            if (value is IList && value.GetType().IsGenericType)
            {
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object o in (IList)value) list.Add(Map(o, map));
                return list;
            }
            // Any other reference, such as an instance of a [Serializable] class, ends up shared
            // by original and copy here, while Unity gives the copy its own copy of such an
            // instance.
            return value;
        }

        internal static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }
    }
}
