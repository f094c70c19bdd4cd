/*
 * Holds UI text references for one stat's level and name, plus another StatUpdater for skill
 * points. Awake turns the component off as soon as the object loads.
 */
using UnityEngine;

public partial class StatUpdater : MonoBehaviour
{
	public Stat stat;
	private Player player;

	[SerializeField]
	protected UnityEngine.UI.Text statLevel;

	[SerializeField]
	protected UnityEngine.UI.Text statName;

	[SerializeField]
	protected StatUpdater skillPointsUpdater;

	// Use this for initialization
	void Awake ()
	{
		this.enabled = false;
	}

	void Start()
	{

	}
		

	public void IncreaseStat()
	{

	}
		

	
	public void DecreaseStat()
	{

	}

	

	public void UpdateStat()
	{

	}
}
