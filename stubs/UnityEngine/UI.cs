// Stand-in for the Unity engine (not rebuilt): the UI components and the event system's raycast,
// as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    /// <summary>
    /// EventSystem.current always returns this one fixed instance in this stub, unlike Unity, where
    /// it is null while no event system is active.
    /// </summary>
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform { get { return gameObject.transform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    /// <summary>An image is what a pointer hits.</summary>
    public class Image : Graphic
    {
        public Sprite sprite;
        public bool raycastTarget = true;
    }

    public class Toggle : Behaviour
    {
        public class ToggleEvent
        {
            readonly List<Action<bool>> listeners = new List<Action<bool>>();

            public void AddListener(Action<bool> listener)
            {
                listeners.Add(listener);
            }

            internal void Invoke(bool value)
            {
                foreach (Action<bool> listener in listeners.ToList())
                {
                    listener(value);
                }
            }
        }

        bool value = true;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change of the value raises onValueChanged.</summary>
        public bool isOn
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        /// <summary>The active objects with an image under the point, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Only Image components are hit in this stub, unlike Unity, whose graphic raycaster
            // also hits other graphics with raycastTarget set, such as Text.
            foreach (GameObject go in GameObject.InDrawingOrder().Reverse())
            {
                UI.Image image = go.GetComponent<UI.Image>();
                if (go.activeInHierarchy && image != null && image.raycastTarget && go.transform.worldRect.Contains(eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = go });
                }
            }
        }
    }
}
