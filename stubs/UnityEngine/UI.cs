// Stand-in for the Unity engine's UI (UnityEngine.UI), its events (UnityEngine.Events,
// UnityEngine.EventSystems) and scene loading (UnityEngine.SceneManagement). Nothing is drawn:
// each keeps what is set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI {

    public class RectTransform {
        public Vector2 anchoredPosition;
    }

    public class Text : Component {
        public string text = "";
        public Color color = Color.white;
        public RectTransform rectTransform { get; } = new RectTransform();
    }

    public class Slider : Component {
        public float value;
    }
}

namespace UnityEngine.Events {

    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke() => _listeners.ForEach(listener => listener());
    }
}

namespace UnityEngine.EventSystems {

    public interface ICancelHandler {
    }
}

namespace UnityEngine.SceneManagement {

    public static class SceneManager {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>The stand-in's feed: the code that builds a scene, in place of its scene file.</summary>
        public static void Register(string name, Action build) => scenes[name] = build;

        /// <summary>Asked for during a frame, the load happens at its end.</summary>
        public static void LoadScene(string name) {
            if (Engine.stepping) {
                Engine.pendingScene = name;
            }
            else {
                Engine.Load(name);
            }
        }
    }
}
