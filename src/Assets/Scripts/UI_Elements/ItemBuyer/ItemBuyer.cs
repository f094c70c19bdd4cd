/*
 * A confirmation window that either buys a market item or throws away an inventory item. Init
 * fills it for a purchase, and InitializeWindow fills it for a slot action, where action 2
 * switches to throw mode. AppyChanges performs the chosen action, and DiscardChanges resets the
 * state and hides the window. Object IDs 101–103 and 205–207 run their own branches through other
 * managers. Other items are added to the inventory and paid for only when adding succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemBuyer : MonoBehaviour
{
    private GameObject BuyItemConfrirmationWindow;

    [SerializeField]
    private Image ItemImage;

    [SerializeField]
    private Text TextObject;

    protected BaseObject nullObject;

    protected BaseObject newItem;

    private CanvasController canvas;

    /// <summary>
    /// throwingItem and slotToThrow are set together by InitializeWindow and cleared together by
    /// DiscardChanges; while throwingItem is true, AppyChanges skips every purchase branch.
    /// </summary>
    private bool throwingItem = false;

    private InventorySlot slotToThrow;

    public ItemBuyer()
    { }

    public CanvasController Canvas
    {
        get
        {
            if (canvas == null)
            {
                canvas = GameManager.Instance.LocalPlayer.PlayerHUD;
            }

            return canvas;
        }
    }


    // Use this for initialization
    void Start()
    {
        BuyItemConfrirmationWindow = gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Only action index 2 sets a message and throw mode. Any other index shows the slot's icon
    /// with empty text and leaves the window in purchase mode with that object as newItem.
    /// </summary>
    public void InitializeWindow(InventorySlot _slot, int _actionIndex)
    {

        if (_slot != null)
        {
            string confirmationText = string.Empty;

            // The slot must hold an item, because SlotItem and its Object are used without checks.
            newItem = _slot.SlotItem.Object;

            ItemImage.sprite = newItem.Icon;

            if (_actionIndex == 2)
            {
                throwingItem = true;
                slotToThrow = _slot;
                confirmationText = "Вы точно хотите выбросить предмет?";

            }

            TextObject.text = confirmationText;
        }
    }

    public void Init(BaseObject _item)
    {
        newItem = _item;

        // Without an assigned image only newItem is stored, so the window can still confirm but
        // shows no price text.
        if (ItemImage != null)
        {
            ItemImage.sprite = newItem.Icon;

            var currencyName = _item.CurrencyText;
            var itemPrice = _item.Price;

            TextObject.text = string.Format("Необходимо {0}: {1}. Подтверждаете покупку?", currencyName, itemPrice);
        }
    }

    // apply changes
    public void AppyChanges()
    {
        if (Canvas != null && newItem != null && !throwingItem)
        {
            // These six IDs never go into the inventory; each of their branches ends with
            // DiscardChanges whatever it did.
            if (newItem.ObjectID == 101 || newItem.ObjectID == 102
               || newItem.ObjectID == 103 || newItem.ObjectID == 205
               || newItem.ObjectID == 206 || newItem.ObjectID == 207)
            {

                if (newItem.ObjectID == 101)
                {
                    GameManager.Instance.LocalPlayer.PlayerHUD.TestLineBuy();
                    GameManager.Instance.LocalPlayer.ChangePlayerBalance(-1 * newItem.ObjectGoldPrice, -1 * newItem.ObjectDiamondPrice);
                }
                else if (newItem.ObjectID == 102)
                {
                    GameManager.Instance.LocalPlayer.PlayerHUD.TestLineBuy();
                    NetworkManager.Instance.SendDiamonds(newItem.ObjectDiamondPrice, true);
                }
                else if (newItem.ObjectID == 103)
                {

                    GameObject guild_panel = GameManager.Instance.LocalPlayer.PlayerHUD.transform.FindChild("GuildPanel").gameObject;
                    if (guild_panel != null)
                    {
                        var wood_shop = guild_panel.GetComponent<WoodShop>();
                        if (wood_shop != null)
                        {
                            wood_shop.BoughtUpgrade();
                        }
                        else
                        {
                            Debug.Log("No workshop script found");
                        }
                    }
                    else
                    {
                        Debug.Log("No guild panel found");
                    }
                    GameManager.Instance.LocalPlayer.ChangePlayerBalance(-1 * newItem.ObjectGoldPrice, 0);
                }
                else if (newItem.ObjectID == 205)
                {
                    BattlePre.Instance.IncreaseBattle(true);
                    NetworkManager.Instance.SendDiamonds(newItem.ObjectDiamondPrice, true);
                }
                else if (newItem.ObjectID == 206)
                {
                    // 206 and 207 differ only in the level set (1 or 2); both refresh the ability
                    // display and remove the offer with market index 3.
                    GameManager.Instance.bonusAbilityStrengthLevel = 1;
                    GameManager.Instance.LocalPlayer.PlayerHUD.bonusAbilityScript.UpdateAbilityStrengthDisplay();
                    NetworkManager.Instance.SendDiamonds(newItem.ObjectDiamondPrice, true);
                    GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(newItem, 3);
                }
                else if (newItem.ObjectID == 207)
                {
                    GameManager.Instance.bonusAbilityStrengthLevel = 2;
                    GameManager.Instance.LocalPlayer.PlayerHUD.bonusAbilityScript.UpdateAbilityStrengthDisplay();
                    NetworkManager.Instance.SendDiamonds(newItem.ObjectDiamondPrice, true);
                    GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(newItem, 3);
                }


                DiscardChanges();

            }
            else
            {
                // For ordinary items, payment and market removal happen only when AddNewItem
                // returns true. On failure the window stays open with its state intact. Items in
                // any other currency do nothing.
                if (newItem.objectCurrency == BaseObject.Currency.Gold)
                {
                    if (Canvas.Player.AddNewItem(newItem))
                    {
                        // The gold branch subtracts both the gold and the diamond price from the
                        // balance.
                        GameManager.Instance.LocalPlayer.ChangePlayerBalance(-1 * newItem.ObjectGoldPrice, -1 * newItem.ObjectDiamondPrice);
                        GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(newItem, 1);
                        DiscardChanges();
                    }
                }
                else if (newItem.objectCurrency == BaseObject.Currency.Diamond)
                {
                    if (Canvas.Player.AddNewItem(newItem))
                    {
                        NetworkManager.Instance.SendDiamonds(newItem.ObjectDiamondPrice, true);
                        GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(newItem, 2);
                        DiscardChanges();
                    }
                }
            }

        }
        else if (throwingItem)
        {
            if (slotToThrow != null)
            {
                var transformSlot = slotToThrow.gameObject.transform;

                // Each child of the slot is destroyed, and RemoveExactItem is called for the slot
                // once per child.
                foreach (Transform transf in transformSlot)
                {
                    Destroy(transf.gameObject);
                    GameManager.Instance.LocalPlayer.RemoveExactItem(slotToThrow);
                }


            }
            // Throw mode always ends here, even when slotToThrow was null.
            DiscardChanges();
        }
    }

    /// <summary>
    /// Called after every completed action, so the next Init or InitializeWindow starts in purchase
    /// mode with no item.
    /// </summary>
    public void DiscardChanges()
    {
        newItem = null;
        gameObject.SetActive(false);
        throwingItem = false;
        slotToThrow = null;
    }

}
