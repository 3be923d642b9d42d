using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Rewired.UI.ControlMapper {

    /// <summary>
    /// Required interface to allow custom navigation and ExitEvent by selectables. It does not follow standard UI.Selectable, and must implemented.
    /// </summary>
    public interface ICustomSelectable : ICancelHandler {

        /// <summary>
        /// Sprite shown when the selectable is highlighted while disabled.
        /// </summary>
        Sprite disabledHighlightedSprite { get; set; }
        Color disabledHighlightedColor { get; set; }
        string disabledHighlightedTrigger { get; set; }
        /// <summary>
        /// Per-direction flags for whether automatic navigation is allowed.
        /// </summary>
        bool autoNavUp { get; set; }
        bool autoNavDown { get; set; }
        bool autoNavLeft { get; set; }
        bool autoNavRight { get; set; }

        /// <summary>
        /// Raised when the selectable receives a cancel, from ICancelHandler.
        /// </summary>
        event UnityAction CancelEvent;
    }
}
