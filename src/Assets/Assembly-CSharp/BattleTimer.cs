/*
 * Counts the battle clock down once a second from the static BattleTime and shows it as minutes
 * and seconds. At zero it adds one block of extra time and switches the caption to the extra-time
 * label. The static halfTimeUp flag is set once the clock drops below halfTime.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BattleTimer : MonoBehaviour
{
    public static float BattleTime;

    public static BattleTimer Instance { get; private set; }

    /// <summary>
    /// Static entry point that only logs a message when no BattleTimer has awoken yet.
    /// </summary>
    public static void StartTimer()
    {
        if (Instance != null)
        {
            Instance.StartTime();
        }
        else
        {
            Debug.Log("timer instance is null");
        }
    }

    public static bool halfTimeUp = false;

    public float totalTime;
    public float halfTime;
    public float additionalTime = 60f;

    [SerializeField]
    private Text _showTimeTypeName;
    private float _currentTime;
    private Text _text;
    private bool _isAdditionalTime;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        
    }

    public void StartTime()
    {
        _text = gameObject.GetComponent<Text>();
        _currentTime = BattleTime;
        _isAdditionalTime = false;
        StartCoroutine(UpdateTimer());
    }

    void ShowTime()
    {
        // Pads seconds below 10 with a leading zero, so 125 shows as 2:05.
        _text.text = ((int)(_currentTime/60)).ToString() + ":"+ ((_currentTime % 60)>9?(_currentTime%60).ToString() : "0" + (_currentTime % 60).ToString());
    }

    IEnumerator UpdateTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            if (_currentTime > 0)
            {
                _currentTime--;
                ShowTime();

                if (_currentTime < halfTime)
                {
                    halfTimeUp = true;
                }
            }
            else if (!_isAdditionalTime)
            {
                _isAdditionalTime = true;
                _currentTime += additionalTime;
                _currentTime--;
                if (_showTimeTypeName != null)
                {
                    _showTimeTypeName.text = "Дополнительное время";
                }
                ShowTime();
            }
        }
    }
}
