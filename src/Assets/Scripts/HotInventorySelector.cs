/*
 * Handles selection of hot bar slots. OnHotItemSelect switches the player to this slot's index and
 * adds a highlight frame behind the slot content. OnHotItemDeselect removes the frame. One frame
 * later, if this slot still holds an item and focus went nowhere or to something other than a hot
 * slot, selection returns to firstSelectedGameObject.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Hot item selector.
/// </summary>
public class HotInventorySelector : MonoBehaviour {
	private InventorySlot slot;
	private GameObject frame;
	private Player player;

	public Player Player {
		get {
			if (player != null)
				return player;
			player = GameManager.Instance.LocalPlayer;
			return player;
		}
	}
	// Use this for initialization
	void Awake () {
		slot = GetComponent<InventorySlot>();
	}

  public void OnHotItemSelect() {
		if (slot != null && Player != null) {
      // Stores this slot as firstSelectedGameObject, so the deselect check can return focus to the
      // last chosen hot slot.
      EventSystem.current.firstSelectedGameObject = this.gameObject;
      player.SwitchHotItem(slot.Index);
			if (GameManager.Instance.FramePrefab != null) {
				frame = Instantiate(GameManager.Instance.FramePrefab) as GameObject;
				frame.transform.SetParent(transform,false);
				frame.transform.position = transform.position;
				frame.transform.SetAsFirstSibling();
			}
		}
	}

  public void OnHotItemDeselect() {
		if (frame != null)
			DestroyImmediate(frame);
		StartCoroutine(CheckIsThisReset());
	}

  public IEnumerator CheckIsThisReset() {
    yield return null;
    // Runs one frame after deselection, once the event system has settled on the new selection.
    if (slot.SlotItem != null) {
      GameObject focused = EventSystem.current.currentSelectedGameObject;
      if (focused == null) {
        EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
      }
      else {
        HotInventorySelector hotSelector = focused.GetComponent<HotInventorySelector>();
        if (hotSelector == null)
          EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
      }
    }
  }

  public void PressedActive() {
    Debug.Log("Pressed active hot item");
  }
}
