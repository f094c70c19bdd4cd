/*
 * A tabbed options panel. Awake collects the tab buttons under tabsHolder, keeps only the panel at
 * lastSelectedPanel active and tints only its tab white. SelectOptionsPanel moves the active panel
 * and the tint together. Tabs and panels are matched by index, so there must be at least as many
 * buttons as panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsCanvasController : MonoBehaviour
{
    [SerializeField]
    protected Transform tabsHolder;

    protected Button[] tabs;

    [SerializeField]
    protected GameObject[] panels;

    protected int lastSelectedPanel = 0;

    private GameManager gameManager;

    public OptionsCanvasController()
    { }

    public GameObject[] Panels
    {
        get
        {
            return panels;
        }
    }

    void Awake()
    {
        if (tabsHolder != null)
        {
            // Includes a Button on tabsHolder itself and nested ones, in hierarchy order.
            tabs = tabsHolder.GetComponentsInChildren<Button>();

            for (int i = 0; i < tabs.Length; i++)
            {
                if (i == lastSelectedPanel)
                {
                    tabs[i].targetGraphic.color = Color.white;
                }
                else
                {
                    tabs[i].targetGraphic.color = Color.grey;
                }
            }

            Debug.LogFormat("Tabs count = {0}", tabs.Length);
        }


        // Only the panels other than lastSelectedPanel are switched off; that one keeps its scene
        // state.
        for (int i = 0; i < panels.Length; i++)
        {
            if (i != lastSelectedPanel)
            {
                panels[i].SetActive(false);
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Cached in Start, so ButtonSoundPlay works only after Start has run.
        gameManager = GameManager.Instance;
    }

    public void ButtonSoundPlay()
    {
        gameManager.audioSource.clip = gameManager.audioManager.button;
        gameManager.audioSource.Play();
    }

    void Update()
    {

    }

    public void SelectOptionsPanel(int newPanel)
    {
        // Out-of-range indices are ignored; choosing the current panel turns it off and on again
        // with no visible change.
        if (newPanel >= 0 && newPanel < panels.Length)
        {
            panels[lastSelectedPanel].SetActive(false);
            tabs[lastSelectedPanel].targetGraphic.color = Color.grey;

            panels[newPanel].SetActive(true);
            tabs[newPanel].targetGraphic.color = Color.white;

            lastSelectedPanel = newPanel;
        }
    }
}
