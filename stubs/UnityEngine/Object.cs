// Stand-in for the engine's (Unity's) object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. Destroyed objects compare equal to null; Instantiate
// clones a hierarchy and points references inside it at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation) {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null) {
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Value is Component comp) Remap(comp, map);
            if (parent != null) clone.transform.SetParent(parent, false);
            if (place) { clone.transform.position = position; clone.transform.rotation = rotation; }
            Engine.Activate(clone);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map) {
            var go = (GameObject)source.MemberwiseClone();
            go.components = new List<Component>();
            go.isAsset = false;
            go.keep = false;
            map[source] = go;
            Engine.objects.Add(go);
            foreach (Component c in source.components) {
                // MemberwiseClone copies every field, private and non-serialized ones too, and
                // Remap then redirects only references into the cloned tree. Unity's Instantiate
                // copies serialized fields only, so this stub also carries over runtime state and
                // shares other referenced objects, such as dictionaries, with the original.
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = go;
                cc.OnCloned();
                go.components.Add(cc);
                map[c] = cc;
                if (c == source.transform) go.transform = (Transform)cc;
            }
            foreach (Transform child in source.transform.children) {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parent_ = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static void Remap(Component comp, Dictionary<object, object> map) {
            for (Type t = comp.GetType(); t != typeof(Component); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.DeclaringType.Namespace == "UnityEngine" || f.FieldType.IsValueType && !f.FieldType.IsArray) continue;
                    object v = f.GetValue(comp);
                    if (v is Array arr && !(v is byte[])) {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is object e && map.TryGetValue(e, out object r)) copy.SetValue(r, i);
                        f.SetValue(comp, copy);
                    } else if (v is IList list && v.GetType().IsGenericType) {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in list) copy.Add(e != null && map.TryGetValue(e, out object r) ? r : e);
                        f.SetValue(comp, copy);
                    } else if (v is Object && map.TryGetValue(v, out object r)) {
                        f.SetValue(comp, r);
                    } else if (v is Delegate) {
                        f.SetValue(comp, null);
                    }
                }
            }
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) {
            if (obj) Engine.toDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            go.transform.root.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type) {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>
        /// Only components are gathered, so FindObjectsOfType(typeof(GameObject)) gives an empty
        /// array here, unlike Unity, which returns the active GameObjects.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type) {
            var list = new List<Object>();
            foreach (GameObject go in Engine.objects.ToArray())
                if (go && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            return list.ToArray();
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool isAsset, keep;
        public Transform transform;
        public bool activeSelf = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types) {
            this.name = name;
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject => this;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (activeSelf == value) return;
            List<MonoBehaviour> before = Engine.Running(this);
            activeSelf = value;
            if (value) Engine.Activate(this);
            else foreach (MonoBehaviour b in before) b.SetRunning(false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour) Engine.Activate(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() {
            var list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() {
            var list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list) {
            if (!go.activeSelf) return;
            foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, list);
        }
        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // Calls the named method on every enabled behaviour of this object, as the engine does.
        public void SendMessage(string methodName, object value = null) {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour b && b.enabled) Engine.Call(b, methodName, value);
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal virtual void OnCloned() { }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component {
        bool _enabled = true;
        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy) b.SetRunning(value);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started, onEnableSent;

        internal override void OnCloned() { awoken = started = onEnableSent = false; }

        internal void SetRunning(bool on) {
            if (on && !awoken) { awoken = true; Engine.Call(this, "Awake"); }
            if (on && enabled && !onEnableSent) { onEnableSent = true; Engine.Call(this, "OnEnable"); }
            if (!on && onEnableSent) {
                onEnableSent = false;
                // Routines end whenever OnDisable is sent, so setting enabled to false stops a
                // behaviour's coroutines here, unlike Unity, where disabling a behaviour leaves
                // its coroutines running.
                Engine.routines.RemoveAll(r => r.owner == this);
                Engine.Call(this, "OnDisable");
            }
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.timers.Add(new Engine.Timer { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
        public void CancelInvoke() => Engine.timers.RemoveAll(t => t.owner == this);
        public void CancelInvoke(string methodName) => Engine.timers.RemoveAll(t => t.owner == this && t.method == methodName);

        // Runs the routine at once up to its first yield, as the engine does.
        public Coroutine StartCoroutine(IEnumerator routine) {
            var r = new Engine.Routine { owner = this, body = routine };
            if (Engine.Step(r)) Engine.routines.Add(r);
            return new Coroutine();
        }
        public Coroutine StartCoroutine(string methodName, object value = null) =>
            StartCoroutine((IEnumerator)Engine.Call(this, methodName, value, false));
        public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.owner == this);
    }

    public class Coroutine { }

    public class Transform : Component, IEnumerable {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();

        internal override void OnCloned() { children = new List<Transform>(); parent_ = null; }

        public Transform parent { get { return parent_; } set { SetParent(value, true); } }
        public Transform root => parent_ == null ? this : parent_.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays = true) {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parent_ != null) parent_.children.Remove(this);
            parent_ = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Vector3 position {
            get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
            set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
            set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        internal Vector3 lossyScale => parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent_ == null ? local : parent_.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 q = (parent_ == null ? p : parent_.InverseTransformPoint(p)) - localPosition;
            q = Quaternion.Inverse(localRotation) * q;
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
        public void LookAt(Vector3 worldPosition) {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
        }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin;
    }
}
