/*
 * A draggable UI item showing one BaseObject in an inventory slot. Setting Object updates the icon
 * and three stone sockets, and setting Owner reparents the item into a slot. Update refreshes a
 * strength bar or stack counter each frame and destroys the item once its object is null. A drag
 * lifts the item onto the swap canvas and records it in the static SelectedItem. On release it
 * returns to its start parent, and if a current touch is off the UI or over a CloseAllWindows
 * target, it opens HUD confirmation window 2 for its owner slot.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventorySlotItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    protected BaseObject _object;
    protected Type _objectType;

    protected Image spriteImage;
    protected Sprite defaultSprite;

    [SerializeField]
    protected Text itemCounter;

    [SerializeField]
    protected Image itemStrenght;

    protected InventorySlot owner;
    public Image[] stonesImages;

    /// <summary>
    /// Shared by all instances: set when a drag begins and cleared when it ends, so reading
    /// SelecterSlot while no drag is running throws.
    /// </summary>
    public static InventorySlotItem SelectedItem;

    private Transform startParentTransform;

    private CanvasController canvas;

    /// <summary>
    /// All three drag handlers do nothing while this is false or while the HUD is in multi-tap
    /// dividing mode.
    /// </summary>
    public bool dragAccepted = true;

    public bool canDivide = true;

    protected int multi = 1;

    public InventorySlotItem()
    { }

    public BaseObject Object
    {
        get
        {
            return _object;
        }
        set
        {
            _object = value;
            // The cached type is cleared together with the object so the two always agree.
            _objectType = _object != null ? _object.GetType() : null;

            if (_object != null)
            {
                if (spriteImage == null)
                {
                    spriteImage = GetComponent<Image>();
                }

                if (spriteImage != null)
                {
                    spriteImage.sprite = _object.Icon;
                }

                // Exactly three sockets are walked, so stonesImages needs at least three entries.
                // Sockets below SlotsCount are shown and get a stone icon when the stored stone ID
                // is positive, and the rest are hidden. A shown socket with ID 0 keeps whatever
                // sprite it had.
                for (int i = 0; i < 3; i++)
                {
                    if (i < _object.SlotsCount)
                    {
                        stonesImages[i].gameObject.SetActive(true);

                        if (_object.ObjectStonesID[i] > 0)
                        {
                            var _stone = BaseObjectResources.GetObjectByID(_object.ObjectStonesID[i]);

                            stonesImages[i].sprite = _stone.Icon;
                        }
                    }
                    else
                    {
                        stonesImages[i].gameObject.SetActive(false);
                    }
                }

            }
            else
            {
                // A null object puts back the sprite captured in Awake.
                if (spriteImage != null)
                {
                    spriteImage.sprite = defaultSprite;
                }
            }
        }
    }

    public InventorySlot Owner
    {
        get
        {
            return owner;
        }
        set
        {
            owner = value;
            // Passing false keeps the item's local values relative to the new slot, and the next
            // lines put it first in order and on the slot's position.
            transform.SetParent(owner.transform, false);
            transform.SetAsFirstSibling();
            transform.position = owner.transform.position;
        }
    }


    public static InventorySlot SelecterSlot
    {
        get
        {
            return SelectedItem.Owner;
        }
    }

    public int Multi
    {
        get
        {
            return multi;
        }
        set
        {
            multi = value;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (dragAccepted && !Canvas.multiTapDividing)
        {
            SelectedItem = this;
            // Kept so OnEndDrag can put the item back where the drag started.
            startParentTransform = transform.parent;

            // Moving under the swap canvas takes the item out of the slot's hierarchy while it
            // follows the pointer.
            transform.SetParent(GameManager.SwapCanvas.transform);

            // With raycasts off, drop targets under the dragged item receive the pointer instead
            // of the item itself.
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragAccepted && !Canvas.multiTapDividing)
        {
            transform.position = eventData.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragAccepted || Canvas.multiTapDividing)
        {
            return;
        }

        bool dropReset = false;

        // A touch sets dropReset if it is not over any UI element, or if the current raycast hit
        // is tagged CloseAllWindows; touches over other UI are skipped. With no active touches,
        // dropReset stays false.
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId))
            {
                if (eventData.pointerCurrentRaycast.gameObject.tag != "CloseAllWindows")
                {
                    continue;
                }
            }
            dropReset = true;

        }

        SelectedItem = null;

        // The item is restored only if it is still on the swap canvas; a drop handler that
        // reparented it during the drop keeps it.
        if (transform.parent == GameManager.SwapCanvas.transform)
        {
            transform.SetParent(startParentTransform);
            transform.position = startParentTransform.position;
        }

        GetComponent<CanvasGroup>().blocksRaycasts = true;

        if (dropReset)
        {
            GameManager.Instance.LocalPlayer.PlayerHUD.GeneralConfirmationWindow(2, owner);
        }
    }

    void Awake()
    {
        spriteImage = GetComponent<Image>();
        // The prefab's starting sprite is saved so that clearing Object can restore it.
        defaultSprite = spriteImage.sprite;
        itemCounter = GetComponentInChildren<Text>();
        // Needs a direct child named Progress with an Image; without it this line throws.
        itemStrenght = transform.FindChild("Progress").GetComponent<Image>();
    }

    public CanvasController Canvas
    {
        get
        {
            if (canvas == null)
            {
                // Fetched from the local player's HUD on first access and cached afterwards.
                canvas = GameManager.Instance.LocalPlayer.PlayerHUD;
            }

            return canvas;
        }
    }

    void Start()
    {

    }

    IEnumerator StatUpdater()
    {
        yield return null;
    }

    void Update()
    {
        UpdateStats();
    }

    void UpdateStats()
    {
        if (_object != null)
        {
            BaseBreakableObject breakableObj = _object as BaseBreakableObject;

            if (breakableObj != null && itemStrenght != null)
            {
                // Casts avoid integer division. For example, Strength 30 of MaxStrength 120 gives
                // 0.25: a quarter-filled bar tinted a quarter of the way from red to green. At
                // full strength the fill is set to zero, so the bar is hidden.
                float strenghtFloat = (float)(breakableObj.Strength) / (float)(breakableObj.MaxStrength);

                if (strenghtFloat == 1)
                {
                    itemStrenght.fillAmount = 0;
                }
                else
                {
                    itemStrenght.fillAmount = strenghtFloat;
                }

                itemStrenght.color = Color.Lerp(Color.red, Color.green, strenghtFloat);
            }
            else if (itemCounter != null)
            {
                // A stack of one shows no number; a stack of 5 shows "5".
                if (_object.StackSize >= 2)
                {
                    itemCounter.text = _object.StackSize.ToString();
                }
                else
                {
                    itemCounter.text = string.Empty;
                }
            }
        }


        // Runs after the display branch, so clearing Object removes this UI item on its next
        // Update.
        if (_object == null)
        {
            DestroyImmediate(this.gameObject);
        }
    }

    public static float Map(float value, float fromA, float fromB, float toA, float toB)
    {
        return ((value - fromA) / (toA - fromA)) * (toB - fromB) + fromB;
    }

    /// <summary>
    /// Same restore as the end of a drag, but aimed at Owner rather than the parent saved when the
    /// drag began.
    /// </summary>
    public void OnDropReset()
    {
        Debug.Log("DropReset");
        transform.SetParent(Owner.transform);
        transform.position = Owner.transform.position;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    public override string ToString()
    {
        return string.Format("Inventory Slot Item for {0}", _object != null ? _object.ToString() : "null");
    }
}
