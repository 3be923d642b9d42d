// Stand-in for the Rewired input library: InputManager_Base gets input going when the scene's
// InputManager wakes, and each Player reads the stand-in Device, which the example and the tests
// feed with typed input in place of real controllers.
using System.Collections.Generic;
using UnityEngine;
using Rewired.Utils.Interfaces;

namespace Rewired {

    public abstract class InputManager_Base : MonoBehaviour {
        protected Platforms.EditorPlatform editorPlatform;
        protected Platforms.Platform platform;
        protected Platforms.WebplayerPlatform webplayerPlatform;
        protected bool isEditor;

        protected abstract void DetectPlatform();
        protected abstract void CheckRecompile();
        protected abstract IExternalTools GetExternalTools();

        private void Awake() {
            DetectPlatform();
            CheckRecompile();
            GetExternalTools();
            Debug.Log("Rewired: platform " + platform);
            if (ReInput.players == null) {
                ReInput.players = new ReInput.PlayerHelper();
            }
        }
    }

    public static class ReInput {
        /// <summary>Null until an InputManager has woken.</summary>
        public static PlayerHelper players { get; internal set; }

        public sealed class PlayerHelper {
            readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId) {
                if (!_players.TryGetValue(playerId, out var player)) {
                    _players[playerId] = player = new Player(playerId);
                }
                return player;
            }
        }
    }

    public class Player {
        readonly int _id;

        internal Player(int id) {
            _id = id;
        }

        public float GetAxis(string actionName) => Device.s_axes.TryGetValue((_id, actionName), out var value) ? value : 0f;

        /// <summary>True only in the first frame stepped after the device pressed the button.</summary>
        public bool GetButtonDown(string actionName) => Device.s_presses.TryGetValue((_id, actionName), out var frame) && frame == Time.frameCount;
    }

    /// <summary>The stand-in's input device, for each player id: axis values held until changed, and button presses.</summary>
    public static class Device {
        internal static readonly Dictionary<(int, string), float> s_axes = new Dictionary<(int, string), float>();
        internal static readonly Dictionary<(int, string), int> s_presses = new Dictionary<(int, string), int>();

        public static void SetAxis(int playerId, string actionName, float value) => s_axes[(playerId, actionName)] = value;

        public static void Press(int playerId, string actionName) => s_presses[(playerId, actionName)] = Time.frameCount + 1;
    }
}

namespace Rewired.Platforms {

    public enum EditorPlatform { None }

    public enum Platform { Unknown, Windows }

    public enum WebplayerPlatform { None }
}

namespace Rewired.Utils.Interfaces {

    public interface IExternalTools {
    }
}

namespace Rewired.Utils {

    public class ExternalTools : IExternalTools {
    }
}

namespace Rewired.Interfaces {

    /// <summary>Only so that this namespace, which InputManager.cs imports, exists.</summary>
    public interface INamespaceMarker {
    }
}
