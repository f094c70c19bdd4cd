/*
 * Shows the end-of-battle panel with a win or loss image, the earned experience and a crystal icon
 * on victory, and returns to mining once the battle has finished. Awake finds the labels by child
 * object name, so experience is written only if a child named Experience exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleResult : MonoBehaviour {


    private Text mainMessage;
    private Text experienceMessage;
    public GameObject winImage;
    public GameObject lostImage;
    public GameObject crystallImage;

	public void Awake()
    {
        Text[] texts = GetComponentsInChildren<Text>();

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i].transform.name.Equals("Winner"))
            {
                mainMessage = texts[i];
            }
            else if (texts[i].transform.name.Equals("Experience"))
            {
                experienceMessage = texts[i];
            }
        }
    }

    public void ShowInfo(bool isWinner, int experience)
    {
        if (experienceMessage != null)
        {
            experienceMessage.text = string.Empty + experience;
        }


        winImage.SetActive(isWinner);
        lostImage.SetActive(!isWinner);
        crystallImage.SetActive(isWinner);

        // A win awards one diamond, sent only while the network is connected.
        if (isWinner && NetworkManager.IsConected)
        {
            NetworkManager.Instance.SendDiamonds(1, false);
        }
    }

    public void GoBackToMining()
    {
        if (GameManager.Instance.State == GameState.Battle && GameManager.Instance.CombatManager.isBattleFinished)
        {
            GameManager.Instance.GoToMine();
        }
    }
}
