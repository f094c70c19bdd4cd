/*
 * Holds a table of daily rewards and pays out a chosen one. GetDailyBouns must run first: it
 * triggers that day's animation and stores the amount and currency flag. UpdateDailyBouns then
 * pays those stored values by telling the server, changing the local balance, spawning a bonus
 * chest under the camera's daily chest anchor and hiding this object. Instance is set in Start, so
 * it is null before then.
 */
using UnityEngine;



using UnityEngine.UI;

using System;

public class DailyBouns : MonoBehaviour
{

    public GameObject setActiveBouns;

    [Serializable]
    public struct BounsStruct
    {
        public GameObject obj;
        public int addPrice;
        public bool isGold;
    }

    public BounsStruct[] bouns = new BounsStruct[7];

    private static DailyBouns _instance;
    public ChestContainer bounsChest;
    private int addPrice;
    private bool isGold;

    public static DailyBouns Instance {
        get {
            return _instance;
        }
    }

    void Start()
    {
        _instance = this;
    }

    void Update()
    {

    }

    /// <summary>
    /// day indexes bouns directly, which is 0 to 6 with the default seven entries. A value outside
    /// the array's range throws.
    /// </summary>
    public void GetDailyBouns(int day)
    {
        bouns[day].obj.GetComponent<Animator>().SetTrigger("Start");
        addPrice = bouns[day].addPrice;
        isGold = bouns[day].isGold;
    }

    public void UpdateDailyBouns()
    {
        NetworkManager.Instance.Request("player.UpdateDailyBonus",null);
        // A non-gold reward is sent to the server through SendDiamonds and credited as the second
        // balance argument. A gold reward only changes the first argument locally. For example,
        // addPrice 50 with isGold false calls ChangePlayerBalance(0, 50).
        if (!isGold) {
            NetworkManager.Instance.SendDiamonds(addPrice, false);
            GameManager.Instance.LocalPlayer.ChangePlayerBalance(0, addPrice);
        } else GameManager.Instance.LocalPlayer.ChangePlayerBalance(addPrice, 0);
        
        ChestContainer _chest = Instantiate(bounsChest, Camera.main.GetComponent<CameraController>().dailyChest.transform.position,Quaternion.identity);
        if(_chest != null)
        {
            // Marks the spawned chest as a bonus chest and makes it fully visible.
            _chest.isBounsChest = true;
            _chest.Visibility = 1f;
        }
        _chest.transform.SetParent(Camera.main.GetComponent<CameraController>().dailyChest.transform); 
        gameObject.SetActive(false);
    }
}
