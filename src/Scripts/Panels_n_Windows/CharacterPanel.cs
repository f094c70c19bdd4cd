using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour 
{

	//variables
    public CharacterStat charStat;       // на какие силы повлиять

	public Slider experienceSlider;		// опыт игрока

    [SerializeField]
    private GameObject statsDistributePanel;

    private Player localPlayer;             // local Player

    public GameObject SkillsButton;     // open stats button
    private Image skillButtonImage;         // изменение цвета кнопки при наличии доступных очков
    private Text skillButtonText;           // изменение текста кнопки при наличии доступных очков

    [SerializeField]
    private Text playerLeveText;    // текст уровня игрока

    // краткая информация о характеристиках
    [Header("Main stats")]
    // Здоровье, мана, скорость, шанс крита
    public Text[] mainParameters;       

    [Header("Magic resistance/attack")]
    // Сопротивление и атака магией
    public Text[] physical;
    public Text[] fire, cold, poison;

	// Use this for initialization
    #region Unity Auto Functions
    private void Awake()
    {
        if (SkillsButton != null)
        {
            skillButtonImage = SkillsButton.GetComponent<Image>();
            // SkillsButton needs a child named "Text" with a Text component.
            skillButtonText = SkillsButton.transform.Find("Text").GetComponent<Text>();
        }
        // The distribute panel always starts hidden, whatever state it was saved in.
        statsDistributePanel.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }
    #endregion

    public void PlayerPressedStatsDistribute()
    {
        statsDistributePanel.SetActive(true);
    }

    public void DeclineStatsDistribute()
    {
        statsDistributePanel.SetActive(false);
    }

    // Инициализация панели 
    public void Init(Player _local)
    {
        Debug.Log("Init characters panel");
        localPlayer = _local;
    }

    // when this obhect becomes active
    public void OnEnable()
    {
        Debug.Log("Update character panel");
        UpdateCharacterPanel();
    }

    public void UpdateCharacterPanel()
    {
        // Uses the GameManager's player when Init has not been called. With no player at all, the
        // panel is left as it is.
        if (localPlayer == null && GameManager.Instance != null && GameManager.Instance.LocalPlayer != null)
        {
            localPlayer = GameManager.Instance.LocalPlayer;
        }

        if (localPlayer == null)
        {
            return;
        }
        // расчитываем прогресс до следующего уровня
        int currentLevel = localPlayer.Level; // уровень по формуле
        
        // сколько нужно опыта для достижения текущего уровня
        int baseExpLevelGroup = (currentLevel - 1) * (currentLevel - 1) * 50;
        // Reaching level n takes (n-1)² × 50 experience in total. Example: level 3 spans 200 to
        // 450, so 300 experience fills the slider to 100 / 250 = 0.4.
        int maxExpLevelGroup = currentLevel * currentLevel * 50;
        
        // опыт игрока
        int curExp = localPlayer.Experience; 
        
        // кол-во очков опыта, получаемых выше минимума для текущего уровня
        int relLevelExp = curExp - baseExpLevelGroup; 
        
        // количество очков опыта, необходимых до следующего уровня
        int relMaxLevelExp = maxExpLevelGroup - baseExpLevelGroup; 
        
        // расчитываем процентное соотношение текущтего опыта и екслен, для уровня
        float expPercent = (float)relLevelExp / (float)relMaxLevelExp;

        // отправляем величину прогрессса в слайдер
        experienceSlider.value = expPercent;

        // количество свободных пунктов
        int unusedStats = localPlayer.UnusedStatPoints;

        // текст верхней кнопки
        string skillText = "Навыки";
        
        if (unusedStats > 0)
        {
            // показывает кол-во неиспользованных очков
            skillText = skillText + "(" + unusedStats + ")";
            // skillButtonImage and skillButtonText are set only in Awake, and only when
            // SkillsButton is assigned. Both branches use them.
            skillButtonText.text = skillText;

            // меняем цвет кнопки на зеленый, если есть неиспользованные очки характеристики
            skillButtonImage.color = new Color(0.0f, 0.68f, 0.12f);
        }
        else
        {
            skillButtonText.text = skillText;

            // стандартный цвет кнопки
            skillButtonImage.color = Color.grey;
        }
        // устанавливаем значение уровня игрока
        playerLeveText.text = string.Empty + localPlayer.Level;
        // === DISPLAYING PLAYER PARAMETERS ===

        // Результаты расчетов базовых характеристик
        PlayerParameters displayedData = new PlayerParameters
            (localPlayer.Stats, localPlayer.Armors, localPlayer.Weapon);

        // базовое здоровье и мана, рассчитанные после раздачи атрибутов
        // health, manna
        SetCharacterParameters(CharacterStat.Health, displayedData.initialHealth, displayedData.maxHealth);
        SetCharacterParameters(CharacterStat.Manna, displayedData.initialManna, displayedData.maxManna);

        // скорость  и шанс крита/уворота
        SetCharacterParameters(CharacterStat.Speed, displayedData.initialSpeed, displayedData.maxSpeed);
        SetCharacterParameters(CharacterStat.Crit, displayedData.initialChanceOfCritDodge, displayedData.resultChanceOfCritDodge);

        // сопротивление и атака физическими повреждениями
        SetCharacterParameters(CharacterStat.Armor, 0, displayedData.physicalResistance);
        // Resistances and elemental attacks use 0 as their base, so any positive value shows
        // green.
        SetCharacterParameters(CharacterStat.Damage, displayedData.initialDamage, displayedData.physicalDamage);

        // сопротивление и атака огнем
        SetCharacterParameters(CharacterStat.FireResist, 0, displayedData.fireResist);
        SetCharacterParameters(CharacterStat.FireAttack, 0, displayedData.fireDamage);

        // сопротивление и атака холодом
        SetCharacterParameters(CharacterStat.ColdResist, 0, displayedData.coldResist);
        SetCharacterParameters(CharacterStat.ColdAttack, 0, displayedData.coldDamage);

        // сопротивление и атака ядом
        SetCharacterParameters(CharacterStat.PoisonResist, 0, displayedData.poisonRisist);
        SetCharacterParameters(CharacterStat.PoisonAttack, 0, displayedData.poisonDamage);

    }

    //////////////
    // Character parameters initialization
    public void SetCharacterParameters(CharacterStat _stat, float _baseParam, float _modificatedParam)
    {
        // Each stat maps to a fixed index. mainParameters needs four entries (health, mana, speed,
        // crit), and physical, fire, cold and poison need two each, resistance first, then attack.
        // The value is shown green above the base, red below it and black when equal.
        Text changableText = null;   // where will we set a parameter?

        switch (_stat)
        {
            case CharacterStat.Health:
                changableText = mainParameters[0];
                break;
            case CharacterStat.Manna:
                changableText = mainParameters[1];
                break;
            case CharacterStat.Speed:
                changableText = mainParameters[2];
                break;
            case CharacterStat.Crit:
                changableText = mainParameters[3];
                break;
            case CharacterStat.Armor:
                changableText = physical[0];
                break;
            case CharacterStat.Damage:
                changableText = physical[1];
                break;
            case CharacterStat.FireResist:
                changableText = fire[0];
                break;
            case CharacterStat.FireAttack:
                changableText = fire[1];
                break;
            case CharacterStat.ColdResist:
                changableText = cold[0];
                break;
            case CharacterStat.ColdAttack:
                changableText = cold[1];
                break;
            case CharacterStat.PoisonResist:
                changableText = poison[0];
                break;
            case CharacterStat.PoisonAttack:
                changableText = poison[1];
                break;
        }

        // displaying caclulated parameters
        changableText.text = string.Empty + _modificatedParam;

        // assigning a color, changed whether compared to a base parameter
        if (_modificatedParam > _baseParam)
            changableText.color = new Color(0.0f, 0.68f, 0.12f);
        else if (_modificatedParam < _baseParam)
            changableText.color = Color.red;
        else
            changableText.color = Color.black;
    }
}
