/*
 * Provides one globally reachable drag helper whose optional Image acts as a blocker that can be
 * switched on and off. It also holds EventTrigger entries for begin drag, drag and end drag, which
 * can be emptied together. Awake registers this object as the instance, hides the image and looks
 * up the three entries. ClearBinding removes every listener from the entries that were found.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class SlotDragManager : MonoBehaviour
{
	protected static SlotDragManager instance;

	private Image blockingImage;
	private EventTrigger eventTrigger;

	private EventTrigger.Entry beginDrag;
	private EventTrigger.Entry drag;
	private EventTrigger.Entry endDrag;

	public static SlotDragManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		// The most recently awakened object becomes the instance that every static member works
		// on.
		instance = this;

		blockingImage = this.GetComponent<Image>();
		if (blockingImage != null)
		{
			blockingImage.enabled = false;
		}

		eventTrigger = this.GetComponent<EventTrigger>();
		if (eventTrigger)
		{
			// List.Find returns null when no entry of that type exists, which is why ClearBinding
			// checks each entry before use.
			beginDrag = eventTrigger.triggers.Find(x => x.eventID == EventTriggerType.BeginDrag);
			drag = eventTrigger.triggers.Find(x => x.eventID == EventTriggerType.Drag);
			endDrag = eventTrigger.triggers.Find(x => x.eventID == EventTriggerType.EndDrag);
		}
	}

	public static void BindSlot(InventorySlotItem item)
	{
		if (instance != null)
		{
		}
	}

	public static void ClearBinding()
	{
		if (instance != null)
		{
			Debug.Log("Clear Function Bindings");

			if (instance.beginDrag != null)
			{
				instance.beginDrag.callback.RemoveAllListeners();
			}

			if (instance.drag != null)
			{
				instance.drag.callback.RemoveAllListeners();
			}

			if (instance.endDrag != null)
			{
				instance.endDrag.callback.RemoveAllListeners();
			}
		}
	}

	public void ToggleImage(bool newToggle)
	{
		// Needs an Image on the same object, since Awake leaves the field null otherwise.
		blockingImage.enabled = newToggle;
	}
}
