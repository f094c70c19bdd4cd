/*
 * A purchase confirmation window for one BaseObject, with the flow chosen by its currency.
 * RequestedPurchase fills in and shows the window, except for IDs 201 to 203, which go straight to
 * Purchaser.BuyHard. On accept, gold items are checked and paid for locally. Diamond items need a
 * server check: the window puts itself and the object into StoreProcessor, calls
 * NetworkManager.CheckDiamonds, and stays open, and ReceiveNetworkCheckResult handles the result.
 * Hard-currency items go to Purchaser. A failure hides the accept button and shows a message, and
 * a success destroys the window.
 */
using UnityEngine;

using UnityEngine.UI;

public class PurchaseNotificator : MonoBehaviour
{

    private BaseObject objectToBuy;
    public GameObject notificationWindow;
    public GameObject productPlacer;
    public Image productImage;
    public Text header;
    public Text prodName;
    public Text price;
    public Text result;
    public GameObject AcceptButton;
    private Purchaser purchaserScript;
    private CharacterStatsUpdater statsUpdaterScript;
    /// <summary>
    /// Fetches the Purchaser component from the GameManager object on first use and caches it. It
    /// stays null if there is none, which the Hard branch checks for.
    /// </summary>
    public Purchaser PurchaserScript
    {
        get
        {
            if (purchaserScript == null)
            {
                purchaserScript = GameManager.Instance.gameObject.GetComponent<Purchaser>();
            }
            return purchaserScript;
        }
    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Both arguments are optional. With a null product the window opens with an empty result text,
    /// but the product panel is not filled. statsUpdaterScript is replaced only by a non-null
    /// argument, so one from an earlier request stays in place.
    /// </summary>
    public void RequestedPurchase(BaseObject _product = null, CharacterStatsUpdater _statsUpdaterScript = null)
    {
        if (_product != null)
        {
            Debug.Log("Requested purchase =" + _product.SpecialName + "/" + _product.ObjectID);
        }
        // IDs 201 to 203 skip the dialog altogether: the window is hidden and objectToBuy is left
        // unchanged.
        if (_product != null && _product.ObjectID >= 201 && _product.ObjectID <= 203)
        {
            PurchaserScript.BuyHard(_product);
            notificationWindow.SetActive(false);
            return;
        }
        notificationWindow.SetActive(true);
        AcceptButton.SetActive(true);
        result.text = string.Empty;
        objectToBuy = _product;
        if (_statsUpdaterScript != null)
        {
            statsUpdaterScript = _statsUpdaterScript;
        }
        if (objectToBuy != null)
        {
            productPlacer.SetActive(true);
            Sprite objectIcon = objectToBuy.Icon;
            productImage.sprite = objectIcon;
            string _specailName = objectToBuy.SpecialName;
            // The message is built from SpecialName and CurrencyText, and the numeric price goes
            // into its own field. string.Empty + Price turns the int into text.
            string _pricetext = " необходимо " + _product.CurrencyText + ": ";
            string _purchaseText =
            "Для приобретения " + _specailName + _pricetext;
            prodName.text = _purchaseText;
            price.text = string.Empty + objectToBuy.Price;

        }
    }

    /// <summary>
    /// Hiding the accept button stops the same request from being sent again until
    /// RequestedPurchase shows the button once more.
    /// </summary>
    private void DisableAcceptButton(string _resultText)
    {
        AcceptButton.SetActive(false);
        result.text = _resultText;
    }

    public void TryingPurchaseOfDiamondProduct(BaseObject _obj)
    {
    }

    public void PressedAcceptButton()
    {
        if (objectToBuy != null)
        {
            // For gold, affordability is checked against Price, and the amount deducted is
            // ObjectGoldPrice.
            if (objectToBuy.objectCurrency == BaseObject.Currency.Gold)
            {
                int _playerGold = GameManager.Instance.LocalPlayer.Stats.GoldBalance;
                if (_playerGold >= objectToBuy.Price)
                {
                    // ID 103 is not added to the inventory. It is handed to WoodShop.BoughtUpgrade
                    // on the HUD child "GuildPanel". The gold is deducted afterwards even when the
                    // panel or the script is missing. PressedCloseButton only destroys the object
                    // at the end of the frame, so the deduction still runs.
                    if (objectToBuy.ObjectID == 103)
                    {
                        Transform _guildPanelTransform = GameManager.Instance.LocalPlayer.PlayerHUD.transform.FindChild("GuildPanel");
                        GameObject _guildPanel = _guildPanelTransform != null ? _guildPanelTransform.gameObject : null;
                        if (_guildPanel != null)
                        {
                            WoodShop _workshopScript = _guildPanel.GetComponent<WoodShop>();
                            if (_workshopScript != null)
                            {
                                _workshopScript.BoughtUpgrade();
                                PressedCloseButton();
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
                        GameManager.Instance.LocalPlayer.ChangePlayerBalance(-1 * objectToBuy.ObjectGoldPrice);
                        return;
                    }
                    // AddNewItem reports whether there was room. When it fails, no gold is taken
                    // and the window stays open with the accept button hidden.
                    if (GameManager.Instance.LocalPlayer.AddNewItem(objectToBuy)) // проверка прошла добавляем объект и списываем золото
                    {
                        GameManager.Instance.LocalPlayer.ChangePlayerBalance(-1 * objectToBuy.ObjectGoldPrice);
                        GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(objectToBuy, 1);
                        PressedCloseButton();
                        return;
                    }
                    else // нет места
                    {
                        string _resultText = "Нет свободного места.";
                        DisableAcceptButton(_resultText);
                    }

                }
                else
                {
                    string _resultText = "Нужно больше золота!";
                    DisableAcceptButton(_resultText);
                    return; // нужно больше
                }
            }
            else

            if (objectToBuy.objectCurrency == BaseObject.Currency.Diamond)
            {
                // The connection flag is checked before any server call. Without a connection the
                // request stops here with a message.
                if (!NetworkManager.IsConected)
                {
                    string _resultText = "Нет подключения к интернету.";
                    DisableAcceptButton(_resultText);
                    return;
                }
                else
                {
                    // Nothing is charged yet. The price is only checked on the server, and the
                    // window stays open until ReceiveNetworkCheckResult is called.
                    StoreProcessor.purchaseScript = this;
                    StoreProcessor.obj = objectToBuy;
                    NetworkManager.Instance.CheckDiamonds(objectToBuy.Price);
                }
            }

            // Покупка Гемов за реальные деньги
            else if (objectToBuy.objectCurrency == BaseObject.Currency.Hard)
            {
                if (PurchaserScript != null)
                {
                    PurchaserScript.BuyHard(objectToBuy);
                }
            }
        }

    }

    /// <summary>
    /// The result is matched against the pending object by reference, so a result for some other
    /// object shows an error. The flag defaults to false, so a call that leaves it out counts as
    /// not enough diamonds.
    /// </summary>
    public void ReceiveNetworkCheckResult(BaseObject _obj, bool _diamondsEnougth = false)
    {
        Debug.Log("Network check received");
        if (_obj != objectToBuy)
        {
            string _resultText = "Обнаружена ошибка.";
            DisableAcceptButton(_resultText);

        }
        else if (!_diamondsEnougth)
        {
            string _resultText = "Нужно больше черепов!";
            DisableAcceptButton(_resultText);
        }
        else
        {
            ProcessDiamodProductPurchase();
        }
    }

    // сервер подтвердил, что черепов достаточно

    private void ProcessDiamodProductPurchase()
    {
        // closeWindow starts as true, and only the no-room case in the default branch clears it.
        // Every other branch ends by destroying the window, including 104 when the stats updater
        // is missing.
        if (objectToBuy != null)
        {
            int _objectID = objectToBuy.ObjectID;

            Debug.Log("Object to buy ID =" + _objectID);
            int _price = objectToBuy.Price;
            bool closeWindow = true;

            // In each branch the local effect comes first and SendDiamonds with the price comes
            // after. For 104, nothing is sent when there is no stats updater.
            switch (_objectID)
            {
                case 102:
                    GameManager.Instance.LocalPlayer.PlayerHUD.TestLineBuy();
                    NetworkManager.Instance.SendDiamonds(_price);
                    break;

                case 104: // сбросить параметры
                    if (statsUpdaterScript != null)
                    {
                        statsUpdaterScript.ResetSkills();
                        NetworkManager.Instance.SendDiamonds(_price);
                    }
                    else
                    {
                        Debug.Log("No stats updater");
                    }
                    break;

                // Кошелек
                case 204:
                    // IDs 204, 210 and 211 all add ObjectDiamondPrice × 1000 to the balance that
                    // gold purchases deduct from. For example, ObjectDiamondPrice 5 adds 5000.
                    GameManager.Instance.LocalPlayer.ChangePlayerBalance(objectToBuy.ObjectDiamondPrice * 1000);
                    NetworkManager.Instance.SendDiamonds(_price);
                    break;

                case 210:
                    GameManager.Instance.LocalPlayer.ChangePlayerBalance(objectToBuy.ObjectDiamondPrice * 1000);
                    NetworkManager.Instance.SendDiamonds(_price);
                    break;

                case 211:
                    GameManager.Instance.LocalPlayer.ChangePlayerBalance(objectToBuy.ObjectDiamondPrice * 1000);
                    NetworkManager.Instance.SendDiamonds(_price);
                    break;

                case 205: // Сбросить попытки
                    // Passes true, where the rewarded ad path passes false.
                    BattlePre.Instance.IncreaseBattle(true);
                    NetworkManager.Instance.SendDiamonds(_price);
                    break;

                case 206: // Ускорение применения способностей, 1 уровень
                    // The level is set to a fixed value, 1 here and 2 for ID 207, not raised by
                    // one. The item is then removed from the market with the argument 3.
                    GameManager.Instance.bonusAbilityStrengthLevel = 1;
                    GameManager.Instance.LocalPlayer.PlayerHUD.bonusAbilityScript.UpdateAbilityStrengthDisplay();
                    NetworkManager.Instance.SendDiamonds(_price);
                    GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(objectToBuy, 3);
                    break;

                case 207: // Ускорение применения способностей, 2 уровень
                    GameManager.Instance.bonusAbilityStrengthLevel = 2;
                    GameManager.Instance.LocalPlayer.PlayerHUD.bonusAbilityScript.UpdateAbilityStrengthDisplay();
                    NetworkManager.Instance.SendDiamonds(_price);
                    GameManager.Instance.LocalPlayer.PlayerHUD.RemoveItemFromMarket(objectToBuy, 3);
                    break;
                default:
                    // A diamond item that goes into the inventory. Diamonds are sent only if the
                    // item was added; otherwise the window stays open with a message.
                    if (GameManager.Instance.LocalPlayer.AddNewItem(objectToBuy))
                    {
                        NetworkManager.Instance.SendDiamonds(_price);
                        PressedCloseButton();
                    }
                    else
                    {
                        string _resultText = "не достаточно места.";
                        closeWindow = false;
                        DisableAcceptButton(_resultText);
                    }
                    break;
            }
            if (closeWindow)
            {
                PressedCloseButton();
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so code after this call in the same method
    /// still runs.
    /// </summary>
    public void PressedCloseButton()
    { //закрываем окно
        Destroy(gameObject);
    }
}
