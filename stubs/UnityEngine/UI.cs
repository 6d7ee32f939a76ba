// Stand-in for Unity's UI system (UnityEngine.UI), its pointer events (UnityEngine.EventSystems) and
// UnityEvent (UnityEngine.Events): no canvas is drawn or laid out; graphics keep their colour,
// material, sprite and text, a RectTransform keeps its anchors and offsets, a selectable knows whether
// it is held down, and a button calls its click listeners. The host delivers the pointer events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    /// <summary>Anchors, pivot, anchored position and size; offsetMin/Max are derived from them as in Unity.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z);
            set
            {
                anchoredPosition = value;
                localPosition = new Vector3(localPosition.x, localPosition.y, value.z);
            }
        }

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Listeners in a list field, so that Instantiate points a copied button's listeners at the copies.</summary>
    public class UnityEvent
    {
        internal List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        static Material _defaultMaterial;

        Material _material;

        public Color color { get; set; } = Color.white;

        /// <summary>Its own material, else the default UI material shared by every graphic.</summary>
        public virtual Material material
        {
            get => _material ?? (_defaultMaterial ??= new Material { name = "Default UI Material" });
            set => _material = value;
        }

        /// <summary>The material to draw with, from the given base; unmasked graphics draw with the base itself.</summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value;
        }
    }

    /// <summary>Held down from a pointer down until the pointer up.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        bool _pointerDown;

        protected bool IsPressed() => enabled && gameObject.activeInHierarchy && _pointerDown;

        public virtual void OnPointerDown(PointerEventData eventData) => _pointerDown = true;
        public virtual void OnPointerUp(PointerEventData eventData) => _pointerDown = false;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
