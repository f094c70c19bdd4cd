// Stand-in for the Unity engine (not the real engine): UI components (keeping their state) and the EventSystem with its event interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        /// <summary>
        /// Unity's Button also ignores clicks from other than the left button or while it is
        /// inactive, but this stub checks only interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public ToggleGroup group;
        [SerializeField] bool m_isOn;

        /// <summary>
        /// This stub has no onValueChanged event, so changing isOn notifies nobody, unlike Unity's
        /// Toggle.
        /// </summary>
        public bool isOn
        {
            get => m_isOn;
            set
            {
                if (m_isOn == value) return;
                if (!value && group != null && !group.allowSwitchOff && gameObject.activeInHierarchy && !group.Others(this).Any(t => t.m_isOn)) return;
                m_isOn = value;
                if (value && group != null) foreach (var t in group.Others(this)) t.m_isOn = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData) { if (interactable) isOn = !isOn; }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal IEnumerable<Toggle> Others(Toggle self) =>
            EngineHost.FindComponents(typeof(Toggle)).Cast<Toggle>().Where(t => t != self && t.group == this && t.enabled);
        public bool AnyTogglesOn() => Others(null).Any(t => t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_minValue, m_maxValue = 1f, m_value;
        public SliderEvent onValueChanged = new SliderEvent();
        // As Unity's: a new range clamps the value, and a changed value calls onValueChanged.
        public float minValue { get => m_minValue; set { m_minValue = value; this.value = m_value; } }
        public float maxValue { get => m_maxValue; set { m_maxValue = value; this.value = m_value; } }
        public float value
        {
            get => m_value;
            set
            {
                float v = Mathf.Clamp(value, m_minValue, m_maxValue);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        /// <summary>
        /// This is a plain field here, so setting it fires no event, whereas Unity's InputField
        /// text setter calls onValueChanged.
        /// </summary>
        public string text;
        public Graphic placeholder;
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class HorizontalLayoutGroup : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class BaseEventData : AbstractEventData { }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        internal PointerEventData() { }
        public Vector2 position;
        public float clickTime;
        public bool dragging;
        public RaycastResult pointerCurrentRaycast;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }
        [SerializeField] GameObject m_firstSelectedGameObject;
        public GameObject firstSelectedGameObject { get => m_firstSelectedGameObject; set => m_firstSelectedGameObject = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// Both overloads return one EngineHost flag for any pointer id, whereas Unity raycasts for
        /// the given pointer.
        /// </summary>
        public bool IsPointerOverGameObject() => EngineHost.PointerOverUI;
        public bool IsPointerOverGameObject(int pointerId) => EngineHost.PointerOverUI;

        /// <summary>
        /// The most recently enabled EventSystem becomes current here, and disabling it leaves
        /// none, whereas Unity falls back to another enabled one.
        /// </summary>
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public enum EventTriggerType { BeginDrag = 13, Drag = 5, EndDrag = 14 }

    public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data); }
        public void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }
}
