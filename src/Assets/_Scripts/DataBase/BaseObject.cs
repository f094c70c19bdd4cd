/*
 * Defines an item asset: rarity, currency and prices, stat and elemental modifiers, gem slots,
 * icon and stack limits. Identity is the numeric ID alone, which both Equals and GetHashCode use.
 * Price and CurrencyText both branch on objectCurrency, and StackSize, RemainPlace and IsStackFull
 * all compare stackSize with maxStackSize.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BaseObject : ScriptableObject {

    public enum Rarity {
        NONE,
        Simple,
        Rare,
        Legendary,
        Special
    }

    public enum Currency {
        Gold,
        Diamond,
        Hard
    }

    /// <summary>
    /// Empty until the first CurrencyText read fills it.
    /// </summary>
    private Dictionary<Currency, string> currencyText = new Dictionary<Currency, string>();
    public Rarity objectRarity = Rarity.NONE;
    public Currency objectCurrency = Currency.Gold;
    [SerializeField]
    protected string objectName;
    [SerializeField]
    protected string specialName;
    [SerializeField]
    protected int objectID;
    [SerializeField]
    protected int objectGoldPrice;
    [SerializeField]
    protected int objectDiamondPrice;
    [SerializeField]
    protected int objectGoldSellPrice;
    [SerializeField]
    protected int powerModificator;
    [SerializeField]
    protected int agilityModificator;
    [SerializeField]
    protected int intelligentModificator;
    [SerializeField]
    protected int fireResist;
    [SerializeField]
    protected int fireDamage;
    [SerializeField]
    protected int coldResist;
    [SerializeField]
    protected int coldDamage;
    [SerializeField]
    protected int poisonResist;
    [SerializeField]
    protected int poisonDamage;
    [SerializeField]
    protected float critAddittive;
    public int slotsCount = 3;
    /// <summary>
    /// Private and without SerializeField, so stone IDs are not saved with the asset.
    /// </summary>
    private int[] objectStonesID = new int[3];
    [SerializeField]
    protected Sprite icon;
    [HideInInspector][SerializeField]
    protected int stackSize = 1;
    [SerializeField][Range(1, 256)]
    protected int maxStackSize = 64;

    public string CurrencyText {
        get {
            if(currencyText.Count == 0) {
                currencyText.Add(Currency.Diamond, "черепов");
                currencyText.Add(Currency.Gold, "золота");
                currencyText.Add(Currency.Hard, "рублей");
            }
            string text = string.Empty;
            currencyText.TryGetValue(objectCurrency, out text);
            return text;
        }
    }

    /// <summary>
    /// Hard has no price field, so it takes the default branch and reports the gold price.
    /// </summary>
    public int Price {
        get {
            switch(objectCurrency) {
                case Currency.Gold:
                return ObjectGoldPrice;
                case Currency.Diamond:
                return ObjectDiamondPrice;
                default:
                return ObjectGoldPrice;
            }
        }
    }

    public string SpecialName { get { return specialName; } }

    public int PowerModificator { get { return powerModificator; } }
    public int AgilityModificator { get { return agilityModificator; } }
    public int IntelligentModificator { get { return intelligentModificator; } }
    public int FireResist { get { return fireResist; } }
    public int FireDamage { get { return fireDamage; } }
    public int ColdResist { get { return coldResist; } }
    public int ColdDamage { get { return coldDamage; } }
    public int PoisonResist { get { return poisonResist; } }
    public int PoisonDamage { get { return poisonDamage; } }
    public float CritAddittive { get { return critAddittive; } }

    public int SlotsCount { get { return slotsCount; } set { slotsCount = value; } }
    public int[] ObjectStonesID {
        get {
            // Any mismatch swaps in a fresh zero-filled array and drops the stored IDs: after
            // SlotsCount goes from 3 to 4, the next read gives four zeros. An array of another
            // length passed to the setter is likewise replaced on the next read.
            if(objectStonesID.Length != slotsCount) {
                objectStonesID = new int[SlotsCount];
            }
            return objectStonesID;
        }
        set { objectStonesID = value; }
    }
    public string ObjectName { get { return objectName; } }
    public int ObjectID { get { return objectID; } set { objectID = value; } }
    public int ObjectGoldPrice { get { return objectGoldPrice; } set { objectGoldPrice = value; } }
    public int ObjectDiamondPrice { get { return objectDiamondPrice; } set { objectDiamondPrice = value; } }
    public int ObjectGoldSellPrice { get { return objectGoldSellPrice; } set { objectGoldSellPrice = value; } }
    public Sprite Icon { get { return icon; } set { icon = value; } }
    /// <summary>
    /// A cap of 1 means a single item; the Range attribute limits inspector values to 1 to 256.
    /// </summary>
    public bool IsStackable { get { return maxStackSize > 1; } }
    public int StackSize {
        get {
            return stackSize;
        }
        // Values above the cap are cut to it, so 100 with a cap of 64 stores 64; zero or negative
        // values are stored as given, and then the asset is destroyed.
        set {
            if(value <= maxStackSize)
                stackSize = value;
            else
                stackSize = maxStackSize;

            if(stackSize <= 0)
                Destroy(this);
        }
    }
    public int MaxStackSize { get { return maxStackSize; } }
    /// <summary>
    /// Room left in the stack: with the default cap of 64 and 10 held, this gives 54.
    /// </summary>
    public int RemainPlace {
        get { return maxStackSize - stackSize; }
    }
    public bool IsStackFull {
        get { return stackSize >= maxStackSize; }
    }

    /// <summary>
    /// Hands off to the typed overload, so objects count as equal whenever their IDs match.
    /// </summary>
    public override bool Equals(object o) {
        if(o == null)
            return false;
        return Equals((BaseObject)o);
    }

    public bool Equals(BaseObject other) {
        // Uses UnityEngine.Object's == operator, which also treats a destroyed object as null.
        if(this == null || other == null)
            return false;
        if(this.objectID != other.objectID)
            return false;
        return true;
    }

    public override string ToString() {
        return string.Format("Object Name = {0}; ID = {1}; Stack Size = {2}", ObjectName, ObjectID, StackSize);
    }

    public override int GetHashCode() {
        return objectID.GetHashCode();
    }

    /// <summary>
    /// true sets the gold price, false the diamond price.
    /// </summary>
    public void AssignNewCost(bool gold, int _value) {
        if(gold)
            objectGoldPrice = _value;
        else
            objectDiamondPrice = _value;
    }

    /// <summary>
    /// The base action logs and reports success; BaseTool overrides it.
    /// </summary>
    public virtual bool Use(RaycastHit hit) {
        Debug.Log("Using hot item");
        return true;
    }

}
