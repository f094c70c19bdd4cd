/*
 * Runs the main menu. Start wires the name field's end-of-edit event to SubmitName, the logo
 * animator gets the goTop trigger, and ActivateEnterName shows the start panel. A non-empty name
 * is passed to GameManager to start the game. SubmitName records every entry, so BeginGame can
 * reuse the last one.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScript : MonoBehaviour
{

    [SerializeField]
    private InputField nameInputField;

    [SerializeField]
    private Button submitButton;

    [SerializeField]
    private string newName;

    [SerializeField]
    private GameObject AnimatedLogo;

    private Animator anim;

    [SerializeField]
    private GameObject GameStartPanel;

    // Use this for initialization
    void Start()
    {
        InputField.SubmitEvent nameInput = new InputField.SubmitEvent();
        nameInput.AddListener(SubmitName);
        nameInputField.onEndEdit = nameInput;

        anim = AnimatedLogo.GetComponent<Animator>();
    }

    public void StartEnterNameWindow()
    {
        anim.SetTrigger("goTop");
    }

    public void ActivateEnterName()
    {
        GameStartPanel.SetActive(true);
    }

    public void SubmitName(string name)
    {
        newName = name;

        // An empty entry is still stored in newName but starts nothing.
        if (name != string.Empty)
        {
            GameManager.Instance.AssignNameAndStart(name);
        }

    }

    public void BeginGame(int startCase)
    {
        if (newName != string.Empty)
        {
            GameManager.Instance.AssignNameAndStart(newName);
        }
    }
}
