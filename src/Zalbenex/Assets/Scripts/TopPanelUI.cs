/*
 * Handles the top HUD panel. Its navigation buttons close every open window through
 * CanvasController and then ask GameManager or NetworkManager to change scene state. It also
 * writes the gold and diamond balances and shows hearts for health. It plays a found-artifact
 * animation in which ChestHasArtifact hands receivedArtifactUI and the two positions to
 * ChangeScale, which then starts PickUpArtifact. ButtonSoundPlay uses the gameManager cached in
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class TopPanelUI : MonoBehaviour
{
    private GameManager gameManager;

    [SerializeField]
    private GameObject ArtifactsSet;
    private Vector3 artifactStartPos;
    private GameObject receivedArtifactUI;
    private Vector3 artifactEndPos;
    [SerializeField]
    private GameObject greenArtifactMark;

    private CanvasController canvasScript;
    [SerializeField]
    protected Text moneyText;
    [SerializeField]
    protected Text dyamondText;

    [SerializeField]
    private GameObject ExitPanel;

    public CanvasController CanvasScript
    {
        // While the local player's PlayerHUD is still null, the lookup is repeated on every
        // access.
        get 
        {
            if (canvasScript == null)
            {
                canvasScript = GameManager.Instance.LocalPlayer.PlayerHUD;
            }
            return canvasScript; 
        }
    }

    public void ToggleInventory()
    {
    }
    public void ToggleOptionMenu()
    {
        CanvasScript.DisplayPanels(15);
    }
    /// <summary>
    /// In Mine state this starts a battle, and in Battle state it returns to the mine only once
    /// combat is finished. Windows are closed in every case.
    /// </summary>
    public void ToggleGameState()
    {
        CanvasScript.DeactivateAllWindows();
        if (GameManager.Instance.State == GameState.Mine)
        {
            GameManager.Instance.BeginNewBattle();
        }
        else if (GameManager.Instance.State == GameState.Battle && GameManager.Instance.CombatManager.isBattleFinished)
        {
            GameManager.Instance.GoToMine();
        }
    }
    public void TryToQuit()
    {
        ExitPanel.SetActive(true);
    }
    public void MakeReturn()
    {
        ExitPanel.SetActive(false);
    }
    public void MakeQuit()
    {
        Application.Quit();
    }
    public void GoToMarket()
    {
        ButtonSoundPlay();
        CanvasScript.DeactivateAllWindows();
        GameManager.Instance.GoToMarket();
    }
    public void GoToMine()
    {
        ButtonSoundPlay();
        CanvasScript.DeactivateAllWindows();
        GameManager.Instance.GoToMine();
    }

    private void Start()
    {
        gameManager = GameManager.Instance;
        greenArtifactMark.SetActive(false);
    }

    public void GoToBattle()
    {
        ButtonSoundPlay();
        CanvasScript.DeactivateAllWindows();
        if (GameManager.Instance.State == GameState.Mine)
        {
            // When not logged in, it sets isBattleRequest and starts a login instead of searching
            // for rivals.
            if (NetworkManager.Instance.isLoggedIn)
            {
                NetworkManager.Instance.FindRivals();
            }
            else
            {
                NetworkManager.Instance.isBattleRequest = true;
                NetworkManager.Instance.LoginRequest();
            }
        }
    }

    public void ChangedPlayerBalance()
    {
        moneyText.text = "" + GameManager.Instance.LocalPlayer.Stats.GoldBalance;
        dyamondText.text = "" + GameManager.Instance.LocalPlayer.Stats.DiomondBalance;
    }

    private void ButtonSoundPlay()
    {
        gameManager.audioSource.clip = gameManager.audioManager.button;
        gameManager.audioSource.Play();
    }

    [SerializeField]
    private HorizontalLayoutGroup Grid;

    [SerializeField]
    private GameObject[] fullHeartsSetsArray;

    [SerializeField]
    private GameObject[] emptyHeartsSetsArray;

    private int lastFullHeartsCount;
    private int lastEmptyHeartsCount;

    /// <summary>
    /// Shared with ChangeScale: index is the sine angle in degrees and multiplier is the extra
    /// scale.
    /// </summary>
    private float index;
    private float multiplier;

    private float artifactMoveSpeed = 2f;
    private float scaleFactor = 2f;
    private float scaleSpeed = 50f;
    //обновляет сердца
    public void UpdateHealthDisplay(float currHP, float maxHP)// update UI to show health
    {
        // Each heart is worth 50 HP and counts round up, so maxHP 120 gives 3 slots and currHP 51
        // gives 2 full hearts.
        int maxHeartsCount = Mathf.CeilToInt(maxHP / fullHeartHPAmount); //сварачиваем результат в верхнюю сторону
        int currHeartsCount = Mathf.CeilToInt(currHP / fullHeartHPAmount); //количествочество целых сердец
        int emptyHeartsCoun = maxHeartsCount - currHeartsCount;

        for (int i = 0; i < fullHeartsSetsArray.Length; i++)
        {
            if ((currHeartsCount > 0) && (i < currHeartsCount))
            {
                fullHeartsSetsArray[i].SetActive(true);
            }
            else
            {
                fullHeartsSetsArray[i].SetActive(false);
            }
        }
        // Empty sets fill every one of the maxHeartsCount slots, not just the missing ones; the
        // full sets cover the first currHeartsCount.
        for (int i = 0; i < emptyHeartsSetsArray.Length; i++)
        {
            if (i <= (maxHeartsCount - 1))
            {
                emptyHeartsSetsArray[i].SetActive(true);
            }
            else
            {
                emptyHeartsSetsArray[i].SetActive(false);
            }
        }

    }

    private float fullHeartHPAmount = 50f;
    public void ChestHasArtifact(Vector3 _artifactSlotPos)
    {
        UnityEngine.Debug.Log("Found artifact");
        // The current artifact count, 0 to 2, chooses which tray child to animate; any other count
        // keeps the previous receivedArtifactUI.
        int artifactIndex = GameManager.Instance.LocalPlayer.ReturnArtifactsCount();
        switch (artifactIndex)
        {
            case 0: receivedArtifactUI = ArtifactsSet.transform.GetChild(0).gameObject; break;
            case 1: receivedArtifactUI = ArtifactsSet.transform.GetChild(1).gameObject; break;
            case 2: receivedArtifactUI = ArtifactsSet.transform.GetChild(2).gameObject; break;
        }
        receivedArtifactUI.SetActive(true);
        artifactStartPos = _artifactSlotPos;
        // The tray position is read before the icon is moved to the chest slot, so PickUpArtifact
        // can fly it back there.
        artifactEndPos = receivedArtifactUI.transform.GetComponent<RectTransform>().position;
        receivedArtifactUI.transform.GetComponent<RectTransform>().position = artifactStartPos;
        StartCoroutine(ChangeScale());
    }

    /// <summary>
    /// The angle rises by scaleSpeed degrees per second, so the scale swells from 1 to 2 and back
    /// over about 3.6 seconds. Once the sine turns negative, just past 180 degrees, the move
    /// starts. The last frame leaves the scale slightly below 1.
    /// </summary>
    IEnumerator ChangeScale()
    {
        Vector3 initaialScale = receivedArtifactUI.transform.localScale;
        bool scaling = true;
        UnityEngine.Debug.Log("Start scale");
        index = 0f;

        while (scaling)
        {
            index = index + Time.deltaTime * scaleSpeed;
            multiplier = Mathf.Sin(index * Mathf.PI / 180);

            receivedArtifactUI.transform.localScale = 
                new Vector3(1 + multiplier,1 + multiplier, 1 + multiplier);

            if (multiplier < 0f)
            {
                StartCoroutine(PickUpArtifact());
                scaling = false;
            }

            yield return null;
        }
       }

    IEnumerator PickUpArtifact()
    {
        UnityEngine.Debug.Log("Pick up");
        bool moving = true;

        while (moving)
        {
            // Each frame covers the fraction artifactMoveSpeed*deltaTime of the remaining
            // distance, so the icon slows as it approaches. It stops within 0.03 units without
            // snapping onto the end point.
            receivedArtifactUI.transform.GetComponent<RectTransform>().position =
                Vector2.Lerp(receivedArtifactUI.transform.GetComponent<RectTransform>().position,
                artifactEndPos, artifactMoveSpeed * Time.deltaTime);
            if (Vector2.Distance(receivedArtifactUI.transform.GetComponent<RectTransform>().position, artifactEndPos) <= 0.03)
            {
                moving = false;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Shows the first _countOfArtifacts of three tray children; the green mark appears only at
    /// exactly three.
    /// </summary>
    public void UpdateArtifactsImage(int _countOfArtifacts)
    {
        for (int i = 0; i < 3; i++)
        {
            if (i < _countOfArtifacts)
            {
                ArtifactsSet.transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                ArtifactsSet.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        if (_countOfArtifacts == 3)
        {
            DisplayGreenTray(true);
        }
        else
        {
            DisplayGreenTray(false);
        }
    }

    public void DisplayGreenTray(bool show)
    {
        greenArtifactMark.SetActive(show);
    }
}
