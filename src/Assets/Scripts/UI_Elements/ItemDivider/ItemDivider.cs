/*
 * A dialog that splits a stack. Init clones the chosen item and its object into the dialog's own
 * slot, and the slider sets how many units the clone takes. ApplyChange subtracts that count from
 * the original and tries to place the clone's object in a free inventory or craft-grid cell. On
 * success the clone's UI and the dialog are destroyed; otherwise the count is added back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ItemDivider : MonoBehaviour
{

    [SerializeField]
    protected Slider slider;

    [SerializeField]
    protected Text from;

    [SerializeField]
    protected Text to;

    [SerializeField]
    protected InventorySlot slot;

    protected InventorySlotItem oldItem;
    protected InventorySlotItem newItem;

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {

    }

    public CanvasController Canvas
    {
        get
        {
            // Looked up from the root on every access, so ApplyChange does nothing when the root
            // has no CanvasController.
            return transform.root.GetComponent<CanvasController>();
        }
    }

    public void Init(InventorySlotItem _item)
    {
        oldItem = _item;

        newItem = Instantiate(oldItem);
        // The object is copied too, so changing the clone's StackSize leaves the original's count
        // alone.
        newItem.Object = Instantiate(oldItem.Object);

        newItem.Owner = slot;

        // The range is 1 to StackSize; a stack of 10 allows moving 1 to 10. The clone keeps the
        // full StackSize until the slider first changes.
        slider.minValue = 1;
        from.text = slider.minValue.ToString();
        slider.maxValue = _item.Object.StackSize;
        to.text = slider.maxValue.ToString();

    }

    public void OnSliderValueChanged()
    {
        newItem.Object.StackSize = (int)slider.value;
    }

    public void ApplyChange()
    {
        if (Canvas != null)
        {
            bool divided = false;
            // The count is subtracted before placement and restored below on failure, so the total
            // is kept. For example, 10 split by 4 leaves 6 and moves 4.
            oldItem.Object.StackSize -= newItem.Object.StackSize;

            // A slot in any other location places nothing, so divided stays false and the count is
            // restored.
            if (oldItem.Owner.Location == SlotLocation.Inventory)
            {
                Debug.Log("Dividing in inventory");

                if (Canvas.Player.AddNewItemAtNull(newItem.Object))
                {
                    divided = true;
                }
            }
            else if (oldItem.Owner.Location == SlotLocation.CraftGrid)
            {
                if (Canvas.Player.CraftController.AddNewItemAtNull(newItem.Object))
                {
                    divided = true;
                }
            }


            if (divided)
            {
                // Only the clone's UI is destroyed; its object now belongs to the inventory or
                // craft grid.
                Destroy(newItem.gameObject);
                Destroy(gameObject);
            }
            else
            {
                oldItem.Object.StackSize += newItem.Object.StackSize;
            }
        }
    }

    public void DiscardChange()
    {
        Destroy(newItem.gameObject);
        Destroy(gameObject);
    }
}
