// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. Instantiate makes a deep copy and Destroy takes effect at the end
// of the frame; the frames themselves are run by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) {
            bool aLives = a, bLives = b;
            return aLives && bLives ? ReferenceEquals(a, b) : aLives == bLives;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroying a component throws an InvalidCastException in this stub, because the argument
        /// is always cast to GameObject. Unity instead removes just that component.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy((GameObject)obj);

        /// <summary>
        /// Copies the hierarchy with new component instances; public fields are copied, and those that
        /// point inside the original hierarchy are pointed at the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) {
            var copies = new Dictionary<Object, Object>();
            var copy = Clone(original, copies);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var (from, to) in copies) {
                if (from is Component && !(from is Transform)) {
                    // Only public instance fields are copied here. Unity also copies private
                    // fields marked SerializeField, so a clone in this stub leaves those fields at
                    // their defaults.
                    foreach (var field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                        field.SetValue(to, Remap(field.GetValue(from), copies));
                    }
                }
            }
            Engine.Awake(copies.Values.OfType<GameObject>().ToList());
            return copy;
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> copies) {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.active = original.active;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (var component in original.components.Where(c => !(c is Transform))) {
                copies[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (var child in original.transform.children) {
                Clone(child.gameObject, copies).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> copies) {
            if (value is Object o && copies.TryGetValue(o, out var copy)) {
                return copy;
            }
            if (value is Object[] array) {
                var mapped = (Object[])array.Clone();
                for (var i = 0; i < mapped.Length; ++i) {
                    mapped[i] = (Object)Remap(mapped[i], copies);
                }
                return mapped;
            }
            return value;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            transform = Add(new Transform());
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            active = value;
            if (value) {
                Engine.Awake(transform.Hierarchy().Select(t => t.gameObject).ToList());
            }
            else {
                Engine.EndCoroutines();
            }
        }

        internal T Add<T>(T component) where T : Component {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new() {
            var component = Add(new T());
            Engine.Awake(new List<GameObject> { this });
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This stub searches inactive children as well. Unity's one-argument
        /// GetComponentInChildren returns a component only from an active GameObject, so here a
        /// hidden panel's Text is still found.
        /// </summary>
        public T GetComponentInChildren<T>() => transform.Hierarchy().SelectMany(t => t.gameObject.components).OfType<T>().FirstOrDefault();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Run();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class Transform : Component {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 up {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays) {
            var worldPosition = position;
            var worldRotation = rotation;
            _parent?.children.Remove(this);
            _parent = parent;
            _parent?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);

        /// <summary>This transform and all below it, parents first.</summary>
        internal IEnumerable<Transform> Hierarchy() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Hierarchy()));
    }
}
