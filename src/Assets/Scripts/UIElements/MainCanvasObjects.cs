using UnityEngine;



using UnityEngine.UI;

public class MainCanvasObjects : MonoBehaviour
{
    public GameObject[] healthBarSlots; // слоты HP юнита 
    public GameObject[] statusTexts; // при нанесении урона появляется текст
    public GameObject[] NameText;
    public Text[] nameTexts;
    public Image[] healthImages; // слоты HP юнита 
    public Image mannaImage;
    public AudioSource battleSoound;
    public AudioSource scrollSoound;
    public static MainCanvasObjects Instance { get; private set; }

    /// <summary>
    /// Set in Awake so other scripts can read Instance in their Start. The last instance to wake
    /// replaces earlier ones.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {

    }

    void Update()
    {
    }

}
