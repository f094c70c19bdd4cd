/*
 * One market offer tile. ReceivedSlotInfo stores the object and fills in the icon, name, price
 * text and currency sprite. ObjectSold swaps the price for a red sold label. Owner reparents the
 * tile into a slot in the same way InventorySlotItem does.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarketSlotItem : MonoBehaviour
{
    [SerializeField]
    private GameObject parent;

    [SerializeField]
    private GameObject ItemImage;

    [SerializeField]
    private GameObject ItemName;

    [SerializeField]
    private GameObject ItemPrice;

    private int slotIndex;

    private BaseObject currentObject;

    private Player currentPlayer;

    [SerializeField]
    private Image currencyImage;

    [SerializeField]
    private Sprite GoldSprite;

    [SerializeField]
    private Sprite DiamondSprite;

    [SerializeField]
    private Sprite RubSprite;
    protected InventorySlot owner;
    protected BaseObject _object;
    protected System.Type _objectType;

    public int Price
    {
        get
        {
            // Read back from the displayed text, so it is valid only while that text is a number;
            // int.Parse throws on the sold label or on empty text.
            return int.Parse(ItemPrice.GetComponent<Text>().text);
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
            transform.SetParent(owner.transform, false);
            transform.SetAsFirstSibling();
            transform.position = owner.transform.position;
        }
    }

    public BaseObject Object
    {
        get
        {
            return _object;
        }
        set
        {
            _object = value;
            // The value must be non-null, because GetType is called on it directly.
            _objectType = _object.GetType();
        }
    }


    public CanvasController Canvas
    {
        get
        {

            return transform.root.GetComponent<CanvasController>();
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

    public void ReceivedSlotInfo(BaseObject obj)
    {
        currentObject = obj;
        Object = obj;
        ItemImage.GetComponent<Image>().sprite = obj.Icon;
        ItemName.GetComponent<Text>().text = obj.ObjectName;
        currentPlayer = GameManager.Instance.LocalPlayer;



        // A gold price takes precedence: gold 50 with diamond 5 shows 50 with the gold sprite.
        if (obj.ObjectGoldPrice > 0)
        {
            ItemPrice.GetComponent<Text>().text = "" + obj.ObjectGoldPrice;
            currencyImage.sprite = GoldSprite;
        }
        else if (obj.ObjectDiamondPrice > 0)
        {
            ItemPrice.GetComponent<Text>().text = "" + obj.ObjectDiamondPrice;
            currencyImage.sprite = DiamondSprite;
        }
        else if (obj.ObjectID > 200 && obj.ObjectID < 204)
        {
            int priceShow = 0;

            if (obj.ObjectID == 201)
            {
                priceShow = 65;
            }
            else if (obj.ObjectID == 202)
            {
                priceShow = 325;
            }
            else if (obj.ObjectID == 203)
            {
                priceShow = 635;
            }

            ItemPrice.GetComponent<Text>().text = "" + priceShow;

            currencyImage.sprite = RubSprite;

        }
        else
        {
            // Any other object clears the currency sprite but leaves the previous price text in
            // place.
            currencyImage.sprite = null;
        }

    }

    public void ObjectSold()
    {
        ItemPrice.GetComponent<Text>().text = "Продано";

        ItemPrice.GetComponent<Text>().color = Color.red;
    }

}
