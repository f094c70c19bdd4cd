/*
 * Holds the player's crafting grid, a row-major gridSize × gridSize array of BaseObject copies,
 * and matches its contents against recipes. Items enter at a random empty cell or at a chosen
 * cell, where equal items stack. CheckRecipe crops the filled area to a square, turns it into a
 * slash-separated ID key, looks it up in CraftRecipesManager and pushes the match and stack
 * multiplier to the player's HUD. NotifyGetCraftResult consumes ingredients after a craft and
 * re-checks. Init must supply the Player first, since every HUD update goes through it.
 */
using UnityEngine;
using System.Text;
using System;

public class CraftPlayerController : MonoBehaviour {

    protected Player player;

    /// <summary>
    /// Side length of the square grid; the default of 5 gives 25 cells.
    /// </summary>
    [SerializeField]
    protected int gridSize = 5;
    public int GridCapasity
    {
        get
        {
            return gridSize * gridSize;
        }
    }
    public BaseObject[] craftGrid;

    /// <summary>
    /// Number of recipe outputs available at once. CheckRecipe computes it, and
    /// NotifyGetCraftResult subtracts it from each ingredient stack.
    /// </summary>
    public int lastRecipeStackMultiplier;
    public CraftRecipe lastFoundRecipe;

    void Awake()
    {
        // Sized once here from gridSize, with every cell starting null.
        craftGrid = new BaseObject[GridCapasity];
    }

    /// <summary>
    /// Funcion que inicializarar datos necesarios
    /// </summary>
    /// <param name="newPlayer">Referencia de player</param>
    public void Init(Player newPlayer)
    {
        player = newPlayer;
    }

    #region IndexGenerators

    public bool CanAddToCraftGrid
    {
        get
        {
            // GetRandomNullIndex loops until it finds a null cell, so callers check this first to
            // avoid spinning on a full grid.
            return Array.Exists(craftGrid, x => x == null);
        }
    }
    public int GetRandomIndex
    {
        get
        {
            return UnityEngine.Random.Range(0, craftGrid.Length);
        }
    }
    public int GetRandomNullIndex
    {
        get
        {
            // Rejection sampling: keeps drawing indexes in 0 to Length-1 until it hits an empty
            // cell.
            int index = GetRandomIndex;
            while (craftGrid[index] != null)
            {
                index = GetRandomIndex;
            }
            return index;
        }
    }

    #endregion

    public void NotifyGetCraftResult(int multiplier = 1)   
    {
        for (int i = 0; i < craftGrid.Length; i++)
        {
            // Cells holding the crafted object's own ID are left untouched. Needs lastFoundRecipe
            // to be non-null.
            if (craftGrid[i] != null && craftGrid[i].ObjectID != lastFoundRecipe.ObjectToCraft.ObjectID)
            {
                Debug.Log("reducing amount of resources");
                craftGrid[i].StackSize -= lastRecipeStackMultiplier;
                if (craftGrid[i].StackSize <= 0)
                {
                    // A destroyed element compares equal to null under Unity's overloaded
                    // operator, so later checks treat the cell as empty.
                    DestroyImmediate(craftGrid[i]);
                }
            }
        }

        CheckRecipe(false);
    }

    /// <summary>
    /// Functio que verifica si hay alguna receta y la actualiza
    /// </summary>
    public void CheckRecipe(bool fullStack = false)
    {
        //declaracion de variables de esapcio fisico
        int firstRow = gridSize;
        int firstCol = gridSize;
        int lastRow = 0;
        int lastCol = 0;

        // Starts at 1, or 100 for a full-stack craft, then drops to the smallest stack found in
        // the grid.
        lastRecipeStackMultiplier = 1;
        if (fullStack)
        {
            lastRecipeStackMultiplier = 100;
        }

        for (int i = 0; i < GridCapasity; i++)
        {
            if (craftGrid[i] != null)
            {
                if (craftGrid[i].StackSize < lastRecipeStackMultiplier)
                {
                    lastRecipeStackMultiplier = craftGrid[i].StackSize;
                }

                int row = i / gridSize;
                int col = i % gridSize;

                if (row < firstRow)
                {
                    firstRow = row;
                }
                if (row > lastRow)
                {
                    lastRow = row;
                }
                if (col < firstCol)
                {
                    firstCol = col;
                }
                if (col > lastCol)
                {
                    lastCol = col;
                }
            }
        }

        // Grows the bounding box to a square by extending it up and left from its bottom-right
        // corner, and shifts it back down or right if it passes the grid edge. For example, items
        // at row 1, columns 2 and 3 give size 1 and a square over rows 0–1, columns 2–3. On an
        // empty grid the bounds stay inverted (size -5), so no cell is read and the key is empty.
        int size = Mathf.Max(lastRow - firstRow, lastCol - firstCol);
        firstRow = lastRow - size;
        firstCol = lastCol - size;

        if (firstRow < 0)
        {
            lastRow += -firstRow;
            firstRow = 0;
            
        }
        if (firstCol < 0)
        {
            lastCol += -firstCol;
            firstCol = 0;           
        }

        StringBuilder receipKey = new StringBuilder();

        for (int i = firstRow; i <= lastRow; i++)
        {
            for (int j = firstCol; j <= lastCol; j++)
            {
                int index = i * gridSize + j;
                if (craftGrid[index] == null)
                {
                    receipKey.Append("0/");
                }
                else
                {
                    receipKey.AppendFormat("{0}/", craftGrid[index].ObjectID);
                }
            }
        }

        string receipString = receipKey.ToString();
        //borrar los 0 y / sobrantes
        receipString = receipString.TrimStart('0', '/');
        receipString = System.Text.RegularExpressions.Regex.Replace(receipString, "(/0)*/$", "");
        lastFoundRecipe = CraftRecipesManager.Instance.FindCraftRecipe(receipString);
        
        if (lastFoundRecipe != null)
        {
            Debug.Log("Found some receipt");
            if (lastFoundRecipe.ObjectToCraft.MaxStackSize > 1)
            {
                // Lowers the multiplier until the total output fits one stack. For example, a
                // multiplier of 10, CountToCraft 4 and MaxStackSize 16 stop at 4.
                while (lastRecipeStackMultiplier * lastFoundRecipe.CountToCraft > lastFoundRecipe.ObjectToCraft.MaxStackSize)
                {
                    lastRecipeStackMultiplier -= 1;
                }
            }
            else
            {
                lastRecipeStackMultiplier = 1;
            }
            //Player hud update receipt slot
            player.PlayerHUD.UpdateCraftResultSlot(lastFoundRecipe, lastRecipeStackMultiplier);
        }
        else
        {
            player.PlayerHUD.UpdateCraftResultSlot(null, 1);
        }
    }

    public void ReducingMaximumPickUpProducingAmount()
    {

    }

    #region FunctionsThaManipulateCraftGrid

    /// <summary>
    /// Funcion que añadi un nuevo objeto en un slot libre disponible
    /// </summary>
    /// <param name="newObject">Nuevo objeto</param>
    /// <returns>Retorna true si si pudo realizar la accion caso contrario false</returns>
    public bool AddNewItemAtNull(BaseObject newObject)
    {
        // Unlike AddNewCraftItemAt, this re-runs CheckRecipe after placing the item.
        if (newObject != null && CanAddToCraftGrid)
        {
            //primero se busca un null aleatorio
            int index = GetRandomNullIndex;
            craftGrid[index] = Instantiate(newObject);
            //Aqui se debe actualziar la CraftGridHUD
            player.PlayerHUD.AddNewCraftGridSlotUI(index);
            CheckRecipe(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Funcion que añadi un nuevo objeto en el indice que se le indique
    /// </summary>
    /// <param name="newObject">Nuevo objeto</param>
    /// <param name="craftIndex">indice del craftGrid</param>
    /// <returns>Retorna true si si pudo realizar la accion caso contrario false</returns>
    public bool AddNewCraftItemAt(BaseObject newObject, int craftIndex)
    {
        if (newObject != null && craftIndex >= 0 && craftIndex < craftGrid.Length)
        {
            if (craftGrid[craftIndex] == null)
            {
                craftGrid[craftIndex] = Instantiate(newObject);

                // Gives the grid copy its own stone-ID array of length SlotsCount, filled from the
                // source's IDs.
                if (newObject.SlotsCount>0 && newObject.ObjectStonesID.Length>0)
                {
                    craftGrid[craftIndex].ObjectStonesID = new int[newObject.SlotsCount];
                    newObject.ObjectStonesID.CopyTo(craftGrid[craftIndex].ObjectStonesID, 0);
                }
                //Aqui se debe actualziar la CraftGridHUD
                player.PlayerHUD.AddNewCraftGridSlotUI(craftIndex);
                return true; //si pudo realizar la operacion
            }
            else
            {
                //si los dos objetos son ==
                if (craftGrid[craftIndex].Equals(newObject) && !craftGrid[craftIndex].IsStackFull)
                {
                    craftGrid[craftIndex].StackSize += newObject.StackSize;
                    return true;
                }
            }

        }
        return false; //no pudo realizar la accion
    }

    #endregion
}
