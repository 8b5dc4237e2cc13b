// Stand-in of Unity's UnityEngine.EventSystems (handlers, event data, EventSystem, ExecuteEvents, EventTrigger) for running Lorbetor off the engine: events go to the handlers that the input module or a test raises them on; raycasts find the UI under the pointer from the graphics' screen rectangles (GraphicRaycaster), and the colliders on the camera's ray through the pointer (PhysicsRaycaster).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	/// <summary>Base of Unity's UI components: the MonoBehaviour messages as overridable methods.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnValidate() { }
		protected virtual void Reset() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnCanvasGroupChanged() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData
	{
		private readonly EventSystem m_EventSystem;
		private bool m_Used;

		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

		public BaseInputModule currentInputModule { get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; } }
		public bool used { get { return m_Used; } }
		public void Use() { m_Used = true; }
		public void Reset() { m_Used = false; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; } = -1;
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 scrollDelta { get; set; }
		public Camera pressEventCamera { get; set; }
		public Vector2 pressPosition { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool dragging { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public bool useDragThreshold { get; set; } = true;
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module;
		public float distance;
		public float index;
		/// <summary>Draw order of a graphic on its canvas: the higher is drawn over the lower.</summary>
		public int depth;
		public int sortingOrder;
		public Vector3 worldPosition;
		public Vector3 worldNormal;

		public bool isValid { get { return module != null && gameObject != null; } }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		/// <summary>Where this raycaster's hits rank against another's: the higher first.</summary>
		public virtual int sortOrderPriority { get { return int.MinValue; } }
		public virtual int renderOrderPriority { get { return int.MinValue; } }
	}

	/// <summary>The colliders that the camera's ray through the pointer meets, nearest first.</summary>
	public class PhysicsRaycaster : BaseRaycaster
	{
		private readonly RaycastHit[] m_Hits = new RaycastHit[64];

		public override Camera eventCamera { get { return GetComponent<Camera>(); } }
		public LayerMask eventMask { get; set; } = -1;

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Camera cam = eventCamera;
			if (cam == null || !cam.pixelRect.Contains(eventData.position))
				return;
			Ray ray = cam.ScreenPointToRay(eventData.position);
			// At most 64 colliders are reported here, while Unity's raycaster by default collects
			// every hit along the ray.
			int count = Physics.RaycastNonAlloc(ray, m_Hits, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & eventMask);
			Array.Sort(m_Hits, 0, count, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
			for (int i = 0; i < count; i++)
			{
				resultAppendList.Add(new RaycastResult()
				{
					gameObject = m_Hits[i].collider.gameObject,
					module = this,
					distance = m_Hits[i].distance,
					index = resultAppendList.Count,
					worldPosition = m_Hits[i].point,
					worldNormal = m_Hits[i].normal
				});
			}
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
		public abstract void Process();
		public virtual void DeactivateModule() { }
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
	}

	public class EventSystem : UIBehaviour
	{
		static private readonly List<EventSystem> s_Systems = new List<EventSystem>();

		private GameObject m_Selected;
		private bool m_SelectionGuard;

		/// <summary>The most recently enabled event system.</summary>
		public static EventSystem current
		{
			// Unity returns the first enabled event system, and its setter only moves an already
			// enabled system to the front; here the last one wins, and the setter adds even a
			// system that is not enabled.
			get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
			set
			{
				if (value == null)
					return;
				s_Systems.Remove(value);
				s_Systems.Add(value);
			}
		}

		public int pixelDragThreshold { get; set; } = 10;
		public GameObject currentSelectedGameObject { get { return m_Selected; } }
		public bool alreadySelecting { get { return m_SelectionGuard; } }

		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}

		protected virtual void OnApplicationFocus(bool hasFocus) { }

		/// <summary>The current event system has its input module process the frame's pointers.</summary>
		protected virtual void Update()
		{
			BaseInputModule module = currentInputModule;
			// Unity also updates every input module each frame and activates the first that asks
			// to; here only the first BaseInputModule component is processed, and only while it is
			// active and enabled.
			if (current == this && module != null && module.isActiveAndEnabled)
				module.Process();
		}

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A nested call from a select or deselect handler returns silently here, where Unity
			// logs an error.
			if (m_SelectionGuard || selected == m_Selected)
				return;
			m_SelectionGuard = true;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
			m_Selected = selected;
			ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		/// <summary>Asks every enabled raycaster; the hits come topmost first, as Unity sorts them.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
				if (raycaster.IsActive())
					raycaster.Raycast(eventData, raycastResults);
			raycastResults.Sort(CompareHits);
		}

		// screen-space UI before what lies in the world, then the canvas's sorting order, the graphic drawn last, the nearest
		static private int CompareHits(RaycastResult a, RaycastResult b)
		{
			// Unlike Unity's comparer, hits from different raycasters are not ranked by their
			// cameras' depth, and sorting layers are not compared before the sorting order.
			if (a.module != b.module)
			{
				if (a.module.sortOrderPriority != b.module.sortOrderPriority)
					return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
				if (a.module.renderOrderPriority != b.module.renderOrderPriority)
					return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
			}
			if (a.sortingOrder != b.sortingOrder)
				return b.sortingOrder.CompareTo(a.sortingOrder);
			if (a.depth != b.depth && a.module == b.module)
				return b.depth.CompareTo(a.depth);
			if (a.distance != b.distance)
				return a.distance.CompareTo(b.distance);
			return a.index.CompareTo(b.index);
		}

		/// <summary>Whether the mouse is over something that the raycasters find.</summary>
		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerInputModule.kMouseLeftId); }

		public bool IsPointerOverGameObject(int pointerId)
		{
			// Raycasts afresh at the mouse position, counts any hit and uses pointerId for nothing
			// else; Unity instead asks the input module whether that pointer last entered an
			// object.
			List<RaycastResult> results = new List<RaycastResult>();
			RaycastAll(new PointerEventData(this) { pointerId = pointerId, position = Input.mousePosition }, results);
			return results.Count > 0;
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T result = data as T;
			if (result == null)
				throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
			return result;
		}

		// The components of an object that take the event: active and enabled behaviours, or any other component.
		static private List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			List<T> result = new List<T>();
			if (target == null || !target.activeInHierarchy)
				return result;
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T handler))
					continue;
				if (c is Behaviour b && !b.isActiveAndEnabled)
					continue;
				result.Add(handler);
			}
			return result;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			return null;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
					return t.gameObject;
			}
			return null;
		}
	}

	public enum EventTriggerType
	{
		PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
		UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
	}

	/// <summary>
	/// Unlike Unity's EventTrigger, no drop, update-selected, move or cancel handler is
	/// implemented, so entries with those IDs are never invoked from here.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
		IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] private List<Entry> m_Delegates;

		public List<Entry> triggers
		{
			get
			{
				if (m_Delegates == null)
					m_Delegates = new List<Entry>();
				return m_Delegates;
			}
			set { m_Delegates = value; }
		}

		private void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id && entry.callback != null)
					entry.callback.Invoke(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { Execute(EventTriggerType.InitializePotentialDrag, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
		public virtual void OnScroll(PointerEventData eventData) { Execute(EventTriggerType.Scroll, eventData); }
		public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
		public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
		public virtual void OnSubmit(BaseEventData eventData) { Execute(EventTriggerType.Submit, eventData); }
	}
}
