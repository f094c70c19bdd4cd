using UnityEngine;

/// <summary>
/// Shows each tutorial step once, at its trigger (0 first mine, 1 first inventory, 2 camera swipe, 3 market, 4 first battle);
/// the steps shown are kept in GameManager.tutorialStep and saved with the player.
/// </summary>
public class TutorialManager : MonoBehaviour {

    [SerializeField]
    private TutorialCanvasController tutorialCanvasPrefab;
    private TutorialCanvasController tutorialCanvas;

    public void ActivateTutorial(int step) {
        int[] steps = GameManager.Instance.tutorialStep;
        if (steps[step] != 0)
            return;
        steps[step] = 1;
        if (tutorialCanvas == null)
            tutorialCanvas = Instantiate(tutorialCanvasPrefab);
        tutorialCanvas.gameObject.SetActive(true);
        switch (step) {
            case 0: tutorialCanvas.FirstTutorial(); break;
            case 1: tutorialCanvas.SecondTutorial(); break;
            case 2: tutorialCanvas.ThirdTutorial(); break;
            case 3: tutorialCanvas.ForthTutorial(); break;
            case 4: tutorialCanvas.FithTutorial(); break;
        }
    }

    public void PlayerSwipedCamera() {
        ActivateTutorial(2);
    }
}
