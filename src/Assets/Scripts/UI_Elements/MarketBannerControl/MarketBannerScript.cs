/*
 * Controls the market dialog banners. CameraMovedRight fills in a name and a line for one of five
 * characters, shows the banner on the side the camera came from and fires the show trigger. It
 * does this once, until DisableMarketBanners fires hide and turns every banner object off. A
 * teleport event hides the banners and deactivates this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarketBannerScript : MonoBehaviour
{
    [SerializeField]
    private Animator marketBannerAnim;

    /// <summary>
    /// Blocks CameraMovedRight from showing or rewriting banners again until DisableMarketBanners
    /// resets it.
    /// </summary>
    private bool bannersShown = false;

    private bool swithcedOff = false;

    [SerializeField]
    private GameObject rightTopBanner;

    [SerializeField]
    private GameObject leftTopBanner;

    [SerializeField]
    private Text characterName;

    [SerializeField]
    private Text characterName2;

    [SerializeField]
    private Text characterDialog;

    [SerializeField]
    private float animSpeedDirection;

    [SerializeField]
    private GameObject downPaper;

    private string chestDialog = " Это твой сундук, в нем можно хранить предметы";
    private string brotherDialog = "Привет, скупаю все, что не нужно.";
    private string dealerDialog = "Сегодня новое поступление по хорошей цене.";
    private string blacksmithDialog = "Готовишься к бою? Давай помогу!";
    private string conductorDialog = "Собрал артефакты для перехода?";

    void Awake()
    {
        DisableMarketBanners();

        downPaper.SetActive(false);

        // Subscribed in Awake, so the handler stays attached after LeavingMarketScene deactivates
        // this object; only OnDestroy removes it.
        GameManager.onMineTeleported += LeavingMarketScene;
    }

    void OnDestroy()
    {
        GameManager.onMineTeleported -= LeavingMarketScene;
    }

    public void CameraMovedRight(bool movedFromRight, int charID)
    {
        if (!bannersShown)
        {
            string characterNameString = string.Empty;
            string dialog = string.Empty;

            // A charID outside 0 to 4 leaves both strings empty, but the banner is still shown.
            switch (charID)
            {
                case 0:
                    characterNameString = "Сундук";
                    dialog = chestDialog;
                    break;
                case 1:
                    characterNameString = "Братство";
                    dialog = brotherDialog;
                    break;
                case 2:
                    characterNameString = "Продавец";
                    dialog = dealerDialog;
                    break;
                case 3:
                    characterNameString = "Кузнец";
                    dialog = blacksmithDialog;
                    break;
                case 4:
                    characterNameString = "Проводник";
                    dialog = conductorDialog;
                    break;
            }

            characterName.text = characterNameString;
            characterName2.text = characterNameString;

            if (movedFromRight)
            {
                rightTopBanner.SetActive(true);
            }
            else
            {
                leftTopBanner.SetActive(true);
            }

            characterDialog.text = dialog;

            marketBannerAnim.SetTrigger("show");

            bannersShown = true;
        }
    }

    public void EnterMarketScene()
    {
    }

    public void LeavingMarketScene()
    {
        DisableMarketBanners();
        gameObject.SetActive(false);
    }

    public void DisableMarketBanners()
    {
        // The hide trigger fires only when banners were shown; the banner objects are turned off
        // either way.
        if (bannersShown)
        {
            if (marketBannerAnim != null)
            {
                marketBannerAnim.SetTrigger("hide");
            }

            bannersShown = false;
        }

        rightTopBanner.SetActive(false);
        leftTopBanner.SetActive(false);
        downPaper.SetActive(false);
    }

    /// <summary>
    /// Hides only the lower paper; the top banners and bannersShown stay as they are.
    /// </summary>
    public void SwitchOffBanners()
    {
        downPaper.SetActive(false);
        swithcedOff = true;
    }
}
