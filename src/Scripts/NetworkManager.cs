using System;
using System.Collections;
using System.IO;
using UnityEngine;
using CyroNor.MessageServer;
using Reply = MiniIT.ExpandoObject;

// The game's client of its message server (the in-process CyroNor.MessageServer stand-in).
// Each reply comes on the next frame, as over a network, and goes to the handler waiting for it.
public class NetworkManager : MonoBehaviour
{
    private static NetworkManager _instance;
    public static NetworkManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(NetworkManager)) as NetworkManager;
                if (_instance == null)
                {
                    GameObject obj = new GameObject();
                    obj.name = "Network Manager";
                    _instance = obj.AddComponent<NetworkManager>();
                    DontDestroyOnLoad(obj);
                }
            }
            return _instance;
        }
    }

    // Connected when the host has named the server's data folder.
    public static bool IsConected
    {
        get { return !string.IsNullOrEmpty(MessageServer.DataFolder); }
    }

    public bool isLoggedIn;
    public bool isBattleRequest; // a battle was asked before login: find rivals after it

    [SerializeField]
    private DailyBouns dailyBonusPrefab;
    private DailyBouns dailyBonus;
    private int playerId;

    // The player id the server gave this save folder.
    private string IdFile
    {
        get { return Path.Combine(Application.persistentDataPath, "ServerPlayerId.txt"); }
    }

    private IEnumerator Deliver(Func<Reply> request, Action<Reply> handler)
    {
        yield return null;
        Reply reply = request();
        string error;
        reply.TryGetMember("errorCode", out error);
        if (error != "ok")
            Debug.Log("Server: " + error);
        if (handler != null)
            handler(reply);
    }

    private void Send(Func<Reply> request, Action<Reply> handler = null)
    {
        if (IsConected && isLoggedIn)
            StartCoroutine(Deliver(request, handler));
    }

    // Sign-in: the reply brings diamonds, the daily bonus day and the notifications left while away.
    public void LoginRequest()
    {
        if (!IsConected)
            return;
        StartCoroutine(Deliver(() =>
        {
            int id;
            int.TryParse(File.Exists(IdFile) ? File.ReadAllText(IdFile) : "", out id);
            return MessageServer.Login(id);
        }, reply =>
        {
            reply.TryGetMember("id", out playerId);
            File.WriteAllText(IdFile, playerId.ToString());
            isLoggedIn = true;
            ShowDiamonds(reply);

            Reply notifications;
            if (reply.TryGetMember("notifications", out notifications) && notifications != null)
                GameManager.Instance.ProcessNotification(notifications);

            int day;
            if (reply.TryGetMember("bonusDay", out day) && day >= 0 && dailyBonusPrefab != null)
            {
                if (dailyBonus == null)
                    dailyBonus = Instantiate(dailyBonusPrefab);
                dailyBonus.gameObject.SetActive(true);
                dailyBonus.GetDailyBouns(day);
            }

            SavePlayerData();
            if (isBattleRequest)
            {
                isBattleRequest = false;
                FindRivals();
            }
        }));
    }

    // The top panel shows the server's balance.
    private void ShowDiamonds(Reply reply)
    {
        Player player = GameManager.Instance.LocalPlayer;
        int diamonds;
        if (player != null && reply.TryGetMember("diamonds", out diamonds))
            player.ChangePlayerBalance(0, diamonds - player.Stats.DiomondBalance);
    }

    // Signs in first when the player is in the game and not signed in yet.
    public void GetDiamonds()
    {
        if (!isLoggedIn)
        {
            if (GameManager.Instance.LocalPlayer != null)
                LoginRequest();
            return;
        }
        Send(() => MessageServer.GetDiamonds(playerId), ShowDiamonds);
    }

    // Answers the purchase waiting in StoreProcessor.
    public void CheckDiamonds(int amount)
    {
        Send(() => MessageServer.CheckDiamonds(playerId, amount), reply =>
        {
            bool enough;
            reply.TryGetMember("enough", out enough);
            ShowDiamonds(reply);
            if (StoreProcessor.purchaseScript != null)
                StoreProcessor.purchaseScript.ReceiveNetworkCheckResult(StoreProcessor.obj, enough);
        });
    }

    // spend: true takes the amount from the balance (refused if short), false adds it.
    public void SendDiamonds(int amount, bool spend = true)
    {
        Send(() => MessageServer.SendDiamonds(playerId, amount, spend), ShowDiamonds);
    }

    // Uploads the player (name, level, experience and the save rivals fight against).
    public void SavePlayerData()
    {
        Player player = GameManager.Instance.LocalPlayer;
        if (player == null)
            return;
        string name = player.PlayerName, data = SaveLoad_Data<PlayerSave>.Save(player.MakePlayerSave());
        int level = player.Level, exp = player.Experience;
        Send(() => MessageServer.SavePlayerData(playerId, name, level, exp, data));
    }

    public void FindRivals()
    {
        Send(() => MessageServer.FindRivals(playerId), reply => CombatManager.Instance.FindRivalResponseHandler(reply));
    }

    // "player.GetRating" opens the rating window; "player.UpdateDailyBonus" claims today's bonus.
    public void Request(string method, object args)
    {
        if (method == "player.GetRating" && args == null && BattlePre.Instance != null)
            args = BattlePre.Instance.topPlayers.Count;
        Send(() => MessageServer.Request(playerId, method, args), reply =>
        {
            string json;
            if (method == "player.GetRating" && reply.TryGetMember("json", out json) && BattlePre.Instance != null)
                BattlePre.Instance.OpenRatingWindow(json);
        });
    }

    // Leaves the rival the battle's result, shown at the rival's next login.
    public void SendNotification(int rival, bool result, int exp)
    {
        if (!CombatManager.Instance.battleWithBot)
            Send(() => MessageServer.SendNotification(playerId, rival, result, exp));
    }
}
