/*
 * A confirmation dialog whose text and accept action depend on a number set in Init. Type 2 asks
 * to discard the item in an inventory slot, types 3 and 5 offer a training battle against a bot,
 * and type 4 only asks to close. PressedAcceptButton carries out the action for the type and then
 * calls DiscardChanges, which also serves as the cancel path: it hides the window and resets the
 * state. Canvas looks up the local player's HUD on first use and caches it.
 */
using UnityEngine;

using UnityEngine.UI;


public class GeneralNotifications : MonoBehaviour
{
    public Text informationText;
    public int typeOfNotification;
    public Sprite standardIcon;
    private GameObject BuyItemConfrirmationWindow;
    protected BaseObject nullObject;
    protected BaseObject newItem;
    [SerializeField]
    private Image ItemImage;
    private CanvasController canvas;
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

    //===================
    // Поля
    private bool throwingItem;
    private InventorySlot slotToThrow;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The icon is reset to standardIcon on each call, so an earlier item's icon does not stay. A
    /// type 2 call with a null slot still records type 2 but leaves the text as it was, and types
    /// outside the switch also keep the previous text.
    /// </summary>
    public void Init(int _notificationType, InventorySlot _slot = null)
    {
        ItemImage.sprite = standardIcon;
        typeOfNotification = _notificationType;
        switch (_notificationType)
        {
            case 2: // выбросить предмет
                if (_slot != null)
                {
                    newItem = _slot.SlotItem.Object;
                    ItemImage.sprite = newItem.Icon;
                    throwingItem = true;
                    slotToThrow = _slot;
                    informationText.text = "Вы точно хотите выбросить предмет?";
                }
                break;
            case 3: // нет с инета
                informationText.text = "Нет доступа к серверу. Провести тренировку?";
                break;
            case 4:

                informationText.text = "Нет доступа к серверу. Закрыть окно?";
                break;
            case 5:
                informationText.text = "Противник не найден. Провести тренировку?";
                break;
        }

    }

    public void PressedAcceptButton()
    {
        if (typeOfNotification == 2) // выбросить предмет
        {          
            if (slotToThrow != null)
            {
                var transform = slotToThrow.gameObject.transform;
                // Goes through the slot's child objects, destroying each one and calling
                // RemoveExactItem once per child. Destroy takes effect at the end of the frame, so
                // the loop over the children is not disturbed.
                foreach (Transform child in transform)
                {
                    Destroy(child.gameObject);
                    GameManager.Instance.LocalPlayer.RemoveExactItem(slotToThrow);
                }
            }
        }

        else if (typeOfNotification == 3 || typeOfNotification == 5)
        {
            // Creates a new battle pre-screen from CombatManager's prefab and starts a bot battle
            // with it.
            BattlePre battlePref = Instantiate(CombatManager.Instance.battlePrePrefab);
            battlePref.BattleWithBot();
        }
        DiscardChanges();
    }

    public void DiscardChanges()
    {
        // For type 5, the player may break blocks again, and the mine controller is reactivated
        // with its input coroutine restarted.
        if (typeOfNotification == 5)
        {
            Player _player = GameManager.Instance.LocalPlayer;
            _player.CanBreak = true;
            if (_player.MineController != null)
            {
                _player.MineController.gameObject.SetActive(true);
                _player.MineController.RestartInputCorouteine();

            }
        }
        newItem = null;
        gameObject.SetActive(false);
        throwingItem = false;
        slotToThrow = null;
        // -1 matches no type, so a later accept press only runs DiscardChanges again.
        typeOfNotification = -1;
    }
}
