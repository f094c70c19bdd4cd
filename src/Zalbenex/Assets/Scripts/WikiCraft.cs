/*
 * Crafting reference panel that starts hidden. It can build 25 empty grid slots and 5 source slots
 * filled from testObjects, and it logs the ingredients of the recipe for a pressed object.
 */
using UnityEngine;
using UnityEngine.UI;

public class WikiCraft : MonoBehaviour
{
    public InventorySlot slotPrefab;
    public InventorySlotItem slotItemPrefab;
    public GameObject grid;
    public GameObject source;
    public BaseObject[] testObjects;
    private void Start()
    {
        gameObject.SetActive(false);
    }
    // Update is called once per frame
    void Update()
    {

    }
    void CreateGrid()
    {
        for (int i = 0; i < 25; i++)
        {
            var slot = Instantiate(slotPrefab);
            // Grid and source slots both use the OreExcange location with indices from 0, so their
            // indices overlap.
            slot.Init(SlotLocation.OreExcange, i);
            slot.transform.SetParent(grid.transform, false);
            slot.transform.SetAsLastSibling();
        }
    }
    void CreateSource()
    {
        for (int i = 0; i < 5; i++)
        {
            var slot = Instantiate(slotPrefab);
            slot.Init(SlotLocation.OreExcange, i);
            slot.transform.SetParent(source.transform, false);
            slot.transform.SetAsLastSibling();
            // testObjects needs at least five entries; a null entry leaves its slot empty.
            if (testObjects[i] != null)
            {
                var item = Instantiate(slotItemPrefab);
                item.Object = testObjects[i];
                item.Owner = slot;
            }
        }
    }
    public void PlayerPressedSomeObject(BaseObject _object)
    {
        CraftRecipe receivedRecipe = CraftRecipesManager.Instance.FindCraftRecipe(_object);
        // Objects without a recipe produce nothing.
        if (receivedRecipe != null)
        {
            Debug.Log(receivedRecipe.RecipeIngredients);
        }
    }
}
