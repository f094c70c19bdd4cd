/*
 * Drives a sequence of tutorial steps. Each step method first calls DisableAllButtons to hide
 * every tutorial element, then turns on only the ones it needs, sets the character name, sprite
 * and text, and often fades in the background image. The third step continues through
 * PressedSlider and HideArrow. Button handlers leave through CloseTutorialWindow, which
 * deactivates the whole object. Ticking test in the Inspector replays the fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class TutorialCanvasController : MonoBehaviour
{

    private float fadeSpeed = 3f;

    private string firstCharacterName = "Шахтер";
    private string firstTutorialText = "Добро пожаловать в твою Шахту! Чувствуй себя как дома!";

    private string secondTutorialText = "Здесь твой инвентарь, нажми, чтобы открыть его.";

    private string secondCharacterName = "Торговец";
    private string thirdTutorialTextA = "Я вижу ты собрал много блоков, загляни ко мне на рыночную площадь, чтобы освободить инвентарь.";
    private string thirdTutorialTextB = "А теперь нажми на иконку рыночной площади.";
    private string fourthTutorialText = "Приветствую странник, если что-то нужно, обращайся к продавцам, свайп влево и вправо, чтобы перемещаться.";

    private string thirdCharacterName = "Проводник";
    private string fithTutorialText = "Здесь ты можешь вызвать других шахтеров на бой. Следи за своим здоровьем, если ты ослаблен тебя легко победить.";

    private string sixthTutorialText = "Не забудь распределить полученное очко опыта в меню персонажа.";

    [SerializeField]
    private Image CharacterImage;
    [SerializeField]
    private Sprite conductor;
    [SerializeField]
    private Sprite minnerSprite;
    [SerializeField]
    private Sprite marketManSprite;
    [SerializeField]
    private GameObject characterWindow;
    [SerializeField]
    private GameObject BigCloseButton;
    [SerializeField]
    private Image fadeImage;
    private float currentAlpha;

    [SerializeField]
    private GameObject inventoryButton;

    [SerializeField]
    private Text tutorialText;

    [SerializeField]
    GameObject faderBack;

    [SerializeField]
    private Text characterName;

    [SerializeField]
    private GameObject marketTutorialScreen;

    [SerializeField]
    private GameObject sliderObject;
    [SerializeField]
    private GameObject arrowToSlider;
    Animator arrowAnim;

    /// <summary>
    /// Lets PressedSlider act only on its first call; nothing shown resets it.
    /// </summary>
    bool sliderNotDisplayedyet = true;

    public bool test;

    private void Start()
    {
        arrowAnim = arrowToSlider.GetComponent<Animator>();
    }

    private void Update()
    {
        // test is cleared before the fade starts, so it works as a one-shot trigger.
        if (test)
        {
            test = false;
            StartCoroutine(FadeIn());
        }
    }

    public void CloseTutorialWindow()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves CharacterImage at whatever sprite it already had, and also asks GameManager to save.
    /// </summary>
    public void FirstTutorial()
    {
        DisableAllButtons();

        characterWindow.SetActive(true);
        characterName.text = firstCharacterName;
        tutorialText.text = firstTutorialText;
        
        faderBack.SetActive(true);
        StartCoroutine(FadeIn());

        BigCloseButton.SetActive(true);

        GameManager.Instance.TryToSaveGame();
    }

    /// <summary>
    /// Keeps the character name and sprite from the previous step and only swaps the text.
    /// </summary>
    public void SecondTutorial()
    {
        UnityEngine.Debug.Log("Activate second tutorial");
        DisableAllButtons();

        characterWindow.SetActive(true);

        faderBack.SetActive(true);
        StartCoroutine(FadeIn());

        tutorialText.text = secondTutorialText;

        inventoryButton.SetActive(true);
    }

    public void SecondTutorialInventoryPressed()
    {
        // Opens HUD panel 0 and then hides the tutorial.
        GameManager.Instance.LocalPlayer.PlayerHUD.DisplayPanels(0);
        CloseTutorialWindow();
    }

    public void ThirdTutorial()
    {
        DisableAllButtons();

        characterWindow.SetActive(true);
        
        CharacterImage.sprite = marketManSprite;
        characterName.text = secondCharacterName;

        faderBack.SetActive(true);
        StartCoroutine(FadeIn());

        arrowToSlider.SetActive(true);
        // Trigger names must match the parameters in the arrow's Animator.
        arrowAnim.SetTrigger("firstArrow");

        tutorialText.text = thirdTutorialTextA;

        // Started by name, so the coroutine must stay named EnableSlider.
        StartCoroutine("EnableSlider");
    }

    IEnumerator EnableSlider()
    {
        // The slider appears half a second after the step is shown.
        yield return new WaitForSeconds(0.5f);
        sliderObject.SetActive(true);
    }

    public void PressedSlider()
    {
        if (sliderNotDisplayedyet)
        {
            sliderNotDisplayedyet = false;
            arrowAnim.SetTrigger("secondArrow");
            tutorialText.text = thirdTutorialTextB;
            // The arrow stays on for 3 seconds after the second trigger, then hides.
            StartCoroutine(HideArrow());
        }
    }

    IEnumerator HideArrow()
    {
        yield return new WaitForSeconds(3f);
        arrowToSlider.SetActive(false);
    }

    /// <summary>
    /// Shows only the market screen, with no fader and no fade.
    /// </summary>
    public void ForthTutorial()
    {
        DisableAllButtons();

        marketTutorialScreen.SetActive(true);
        CharacterImage.sprite = marketManSprite;
        UnityEngine.Debug.Log("Tutorial disabled");

    }

    public void PressedArrow(int direction)
    {
        // direction is passed to MarketManager unchanged before the window closes.
        GameManager.Instance.MarketManager.PressedTutorialArrow(direction);
        CloseTutorialWindow();
    }

    /// <summary>
    /// Shows the fader without a fade and keeps the previous sprite.
    /// </summary>
    public void FithTutorial()
    {
        DisableAllButtons();

        characterName.text = thirdCharacterName;

        faderBack.SetActive(true);

        BigCloseButton.SetActive(true);

        characterWindow.SetActive(true);

        tutorialText.text = fithTutorialText;
    }

    private void DisableAllButtons()
    {
        characterWindow.SetActive(false);
        marketTutorialScreen.SetActive(false);
        faderBack.SetActive(false);

        BigCloseButton.SetActive(false);
        inventoryButton.SetActive(false);

        sliderObject.SetActive(false);
        arrowToSlider.SetActive(false);
    }

    public void PressedFightButton()
    {

    }

    /// <summary>
    /// Alpha starts at 0 and rises by fadeSpeed*deltaTime each frame until it passes 0.8. At 60
    /// frames per second each step is about 0.05, so the fade takes about 17 frames. The outer loop
    /// runs only once.
    /// </summary>
    IEnumerator FadeIn()
    {
        bool fading = true;
        currentAlpha = 0f;
        Color c = fadeImage.color;
        while (fading)
        {
            for (float f = 0f; f <= 0.8; f += fadeSpeed * Time.deltaTime)
            {
                c.a = f;
                fadeImage.color = c;
                if (f >= 0.75)
                {
                    fading = false;
                }
                yield return null;
            }
            fading = false;
        }
    }
}
