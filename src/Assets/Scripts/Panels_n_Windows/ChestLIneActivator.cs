using UnityEngine;

public class ChestLIneActivator : MonoBehaviour {


	public int lineID;
	private CanvasController canvasControllerScript;

	public CanvasController CanvasControllerScript
	{
		get
		{
			if (canvasControllerScript == null)
			{
				canvasControllerScript = GameManager.Instance.LocalPlayer.PlayerHUD;
			}
			return canvasControllerScript;
		}
	}

	private int activeSlotsCount;

	public BaseObject chestLinePrefabGold;
	public BaseObject chestLinePrefabDiamond;

	// Use this for initialization
	private void Start () {
		
	}
	
	// Update is called once per frame
	private void Update () {
		
	}

	public void PressedActivateButton()
	{

		// Сколько нужно линий, тогда такую цену и ставим

		int numberOfCreatedLine = CanvasControllerScript.ActiveChestSlotsCount / 6;

		// The cost is written onto this asset itself before it is passed to the purchase flow.
		BaseObject newLine = chestLinePrefabDiamond;

		newLine.AssignNewCost (false, ((numberOfCreatedLine - 3) * 50));

		GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem (newLine, null);
	}
}
