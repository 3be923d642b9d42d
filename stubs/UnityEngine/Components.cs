// Stand-in for the Unity engine's built-in components (2D physics, camera, sprites, animation,
// audio, canvas group), its attributes and SystemInfo. Nothing is drawn or played: each component
// keeps what is set on it, and the colliders are axis-aligned boxes tested by Engine.
using System;
using System.Linq;

namespace UnityEngine {

    public class Camera : Behaviour {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The active camera tagged "MainCamera".</summary>
        public static Camera main => Engine.objects.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity;

        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public class Collider2D : Component {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal Vector2 Center => (Vector2)transform.position + offset;

        internal bool Overlaps(Vector2 center, Vector2 otherSize) =>
            Math.Abs(Center.x - center.x) * 2 < size.x + otherSize.x && Math.Abs(Center.y - center.y) * 2 < size.y + otherSize.y;
    }

    public class Collision2D {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics2D {
        /// <summary>The active colliders overlapping the box; the angle is ignored, boxes stay axis-aligned.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) =>
            Engine.Colliders().Where(c => c.Overlaps(point, size)).ToArray();
    }

    public class Sprite : Object {
    }

    public class SpriteRenderer : Component {
        public Color color = Color.white;
        public bool enabled = true;
    }

    public class Animator : Behaviour {
        /// <summary>The last state played and the last trigger set, for the stand-in's readers.</summary>
        public string state { get; private set; }
        public string trigger { get; private set; }

        public void Play(string stateName) => state = stateName;
        public void SetTrigger(string name) => trigger = name;
    }

    public class AudioSource : Behaviour {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class CanvasGroup : Component {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class SystemInfo {
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => Environment.OSVersion.ToString();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute {
        public TooltipAttribute(string tooltip) {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public RequireComponent(Type type) {
        }
    }
}
