/*
 * Shows battle results from a server response. When errorCode is ok, the comma-separated enemy,
 * exp and result fields are matched by index into one text row each, cloned from a hidden template
 * after older rows are removed. The window then opens and calls OnShowWindowState(false) on the
 * local player; Back reverses both. Instance is whichever window ran Awake last.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniIT;

public class NotificationWindow : MonoBehaviour
{

    private static NotificationWindow _instance;

    [Header("Temp")]
    [SerializeField]
    private GameObject template;

    public static NotificationWindow Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    public void NotificationResponseHandler(ExpandoObject data)
    {
        string errorCode = string.Empty;

        data.TryGetMember<string>("errorCode", out errorCode);

        if (errorCode.ToLower() == "ok")
        {
            string enemy = string.Empty;
            string exp = string.Empty;
            string result = string.Empty;

            data.TryGetMember<string>("enemy", out enemy);
            data.TryGetMember<string>("exp", out exp);
            data.TryGetMember<string>("result", out result);

            // The three lists must have matching counts, and each result must parse as a boolean.
            // For example, enemy "A,B", exp "10,20" and result "true,false" give the rows "A, Win,
            // 10 exp." and "B, Lose, 20 exp.".
            string[] _enemy = enemy.Split(',');
            string[] _exp = exp.Split(',');
            string[] _result = result.Split(',');

            Text refToText = template.transform.FindChild("Text").GetComponent<Text>();

            // Every sibling except the template is destroyed, so rows from an earlier response
            // don't pile up.
            foreach (Transform oldEntry in template.transform.parent)
            {
                if (oldEntry != template.transform)
                    Destroy(oldEntry.gameObject);
            }

            for (int i = 0; i < _enemy.Length; i++)
            {
                string resultText = bool.Parse(_result[i]) ? "Win" : "Lose";

                // The template's own text is set before cloning, so each clone copies its row; the
                // template keeps the last row's text.
                refToText.text = _enemy[i] + ", " + resultText + ", " + _exp[i] + " exp.";

                GameObject entry = Instantiate(template);

                entry.SetActive(true);

                // Setting parent directly keeps the clone's world position.
                entry.transform.parent = template.transform.parent;
            }

            gameObject.SetActive(true);

            if (GameManager.Instance.LocalPlayer)
            {
                GameManager.Instance.LocalPlayer.OnShowWindowState(false);
            }
        }

    }

    public void Back()
    {
        if (GameManager.Instance.LocalPlayer)
        {
            GameManager.Instance.LocalPlayer.OnShowWindowState(true);
        }
        gameObject.SetActive(false);
    }

}
