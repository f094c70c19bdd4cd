using UnityEngine;

/// <summary>
/// Shows each tutorial step once, at its trigger (0 first mine, 1 first block picked up: the inventory, 2 enough blocks: the way to the market, 3 market arrival, closed by the first swipe, 4 first battle);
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

    // The market's first swipe closes its tutorial screen (step 3).
    public void PlayerSwipedCamera() {
        if (tutorialCanvas != null)
            tutorialCanvas.CloseTutorialWindow();
    }
}
