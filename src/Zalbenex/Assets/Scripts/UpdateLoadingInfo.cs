/*
 * Writes the loading label, adding dots for the progress stage or a damaged-save notice.
 */
using UnityEngine.UI;
using UnityEngine;

public class UpdateLoadingInfo : MonoBehaviour
{
    [SerializeField]
    private Text loadingText;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateLoadingText(int stage)
    {
        string dotString;
        // Stages 0 to 4 add 1 to 5 dots, stage 10 adds the damaged-save message, and any other
        // value shows the bare label.
        switch (stage)
        {
            case 0: dotString = "."; break;
            case 1: dotString = ".."; break;
            case 2: dotString = "..."; break;
            case 3: dotString = "...."; break;
            case 4: dotString = "....."; break;
            case 10: dotString = "/ Файл сохраненения поврежден"; break;
            default: dotString = ""; break;
        }
        loadingText.text = "Загрузка" + dotString;
    }
}
