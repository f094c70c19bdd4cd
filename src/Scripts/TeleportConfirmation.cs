/*
 * Handles a teleport confirmation window. Declining hides it, while accepting or choosing a mine
 * clears the market portal flag and starts Load. Load marks generation unfinished, goes to the
 * mine and waits 2 seconds. It then enters a new biome or the chosen mine's biome and hides the
 * window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class TeleportConfirmation : MonoBehaviour
{
	private GameObject thisObject;
	private Mine mine;

	// Use this for initialization
	void Start ()
	{
		thisObject = this.gameObject; 

	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void DeclineTeleport()
	{
		DisableWindow();
	}

	public void AcceptTeleport()
	{
		MarketManager.Instance.PortalIsActivated = false;
		StartCoroutine (Load ());
	}

	public void ChooseBiom(Mine _mine)
	{
		
		MarketManager.Instance.PortalIsActivated = false;
		// Kept in a field because Load reads it only after its 2-second wait.
		mine = _mine;
		StartCoroutine(Load(true));
	}

	private void DisableWindow()
	{
		thisObject.SetActive (false);
	}

	public void GoToMine()
	{		
		GameManager.Instance.GoToMine ();
	}

	IEnumerator Load(bool choose = false)
	{
		GameManager.Instance.generationIsFinished = false;
		GoToMine ();
		yield return new WaitForSeconds (2.0f);
		if (!choose) 
		{
			GameManager.Instance.GoToNewBiom ();
		} 
		else 
		{
			GameManager.Instance.GoToChooseBiom (mine);
		}
		DisableWindow ();
	}
}
