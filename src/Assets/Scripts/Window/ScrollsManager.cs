/*
 * Tracks the player's scroll energy and drives the bot's use of scrolls. EnergyFloat runs from 0
 * to 10 and rises by stepManna every stepDelay seconds in Update while addManna is set. Its setter
 * caps the value, stops regeneration at the cap, raises EnergyFloatChanged, and updates the
 * integer Energy, which raises EnergyUpped only when it changes. Start builds one Scroll button
 * for each non-null scroll in CombatManager.scrollsArray and sets the energy to 5.
 * SetMagicModificators scales the regeneration delay and the bot's pace, and StartEnemyUseScrolls
 * starts the bot's loop, which runs until the battle finishes.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;

public class ScrollsManager : MonoBehaviour
{
    public GameObject scrollButtonPrefab; // объект в котором передаётся вся информация о свитке

    public Scroll[] scrolls = new Scroll[3]; // информация о свитках которые носит игрок
    public const int SizeOfScrolls = 3;
    public const int MaxEnergy = 10;
    private int energy;
    private float energyFloat;
    private Coroutine pushProgressBarCoroutine;
    private bool addManna = true;
    private float nextMannaAddTime;
    private float stepDelay = .4f;
    private float stepManna = .1f;
    private float[] intelligenceModificator = new float[2] { 1, 1 };
    private int[] scrollID = new int[3] { -1, -1, -1 };

    public static ScrollsManager Instance { get; private set; }

    public event System.Action<int> EnergyUpped;
    public event System.Action<float> EnergyFloatChanged;


    /// <summary>
    /// Holds the floor of EnergyFloat. Going from 4.9 to 5.0 raises EnergyUpped(5), while steps
    /// within 4.x raise nothing.
    /// </summary>
    public int Energy
    {
        get { return energy; }
        private set
        {
            if (energy == value)
            {
                return;
            }
            energy = value;
            if (EnergyUpped != null)
            {
                EnergyUpped(energy);
            }
        }
    }

    public float EnergyFloat
    {
        get { return energyFloat; }
        set
        {
            // At the cap, regeneration stops until ChangeEnergy sets addManna again.
            if (value > MaxEnergy)
            {
                energyFloat = MaxEnergy;
                addManna = false;
            }
            else
            {
                energyFloat = value;
            }
            if (EnergyFloatChanged != null)
            {
                EnergyFloatChanged(energyFloat);
            }
            Energy = Mathf.FloorToInt(energyFloat);
        }
    }



    /// <summary>
    /// The cost is subtracted through the setter, so the events fire, even for a negative value. A
    /// negative result is then set to 0 on the field directly, and no event fires for that reset.
    /// </summary>
    public void ChangeEnergy(int energyValue)
    {
        EnergyFloat -= energyValue;
        addManna = true;
        if (energyFloat < 0)
        {
            energyFloat = 0;
        }
    }

    IEnumerator PushProgressBar()
    {
        yield return null;
    }

    public void StartEnemyUseScrolls()
    {
        if (CombatManager.Instance.scrollsArray.Length != 0)
        {
            StartCoroutine(EnemyUseScrolls());
        }
    }

    /// <summary>
    /// Loads every BaseScroll under Resources "MagicScrolls/" and fills three slots with distinct
    /// indices from RandomScroll. Until the battle finishes, it then fires a random slot at
    /// intervals. Def scrolls keep their type and every other type is passed as Attack, and
    /// ScrollDamage gets true for the bot's side.
    /// </summary>
    IEnumerator EnemyUseScrolls()
    {
        BaseScroll[] baseScrolls = Resources.LoadAll<BaseScroll>("MagicScrolls/");
        BaseScroll[] usesBaseScrolls = new BaseScroll[3];
        for(int i =0; i<SizeOfScrolls;i++)
        {
            int botScrollID = RandomScroll(i, baseScrolls.Length);
            if(baseScrolls[botScrollID] != null)
            {
                usesBaseScrolls[i] = baseScrolls[botScrollID];
            }
        }
        while (CombatManager.Instance._battleState != BattleState.Finished)
        {
            // The interval is 10 to 16 seconds scaled by the enemy modifier. For example, enemy
            // intelligence 25 gives a modifier of 0.75 and a wait of 7.5 to 12 seconds.
            yield return new WaitForSeconds(Random.Range(10 * intelligenceModificator[1], 16 * intelligenceModificator[1]));
            // The int overload of Random.Range excludes its upper bound, so this picks 0, 1 or 2.
            int index = Random.Range(0, 3);
            if (usesBaseScrolls[index] != null)
            {
                BaseScroll useScroll = usesBaseScrolls[index];
                BaseScroll.Type botTypeScroll;
                if (useScroll.typeScroll == BaseScroll.Type.Def)
                {
                    botTypeScroll = BaseScroll.Type.Def;
                }
                else
                {
                    botTypeScroll = BaseScroll.Type.Attack;
                }
                StartCoroutine(SoundPlay(useScroll));
                CombatManager.Instance.StartScrollEffect(useScroll.FX, useScroll.endFX, useScroll.activeTime, botTypeScroll, useScroll.skyFX, useScroll.stan);
                CombatManager.Instance.ScrollDamage(true, useScroll);
                
            }

        }

    }

    /// <summary>
    /// Once a slot has an index, the same one is returned on later calls. Otherwise it draws an
    /// index from 0 to baseScrollsCount - 1 and, if another slot already holds it, draws again by
    /// recursion. A slot's own -1 never matches a draw.
    /// </summary>
    private int RandomScroll(int i, int baseScrollsCount)
    {
        if (scrollID[i] != -1)
        {
            return scrollID[i];
        }
        int rnd = Random.Range(0, baseScrollsCount );
        for(int e = 0; e < SizeOfScrolls; e++)
        {
            if(scrollID[e] == rnd)
            {
                rnd = RandomScroll(i, baseScrollsCount);
            }
        }
        scrollID[i] = rnd;     
        return rnd;
    }

    private IEnumerator SoundPlay(BaseScroll scroll)
    {
        yield return new WaitForSeconds(.2f);
        if (scroll.sound != null)
        {
            MainCanvasObjects.Instance.scrollSoound.clip = scroll.sound;
            MainCanvasObjects.Instance.scrollSoound.Play();
        }
    }

    // Use this for initialization
    void Awake()
    {
        Instance = this;     
    }

    void Start()
    {
        BaseScroll[] scrollsSlots = CombatManager.Instance.scrollsArray; // указаны в CombatManager
        foreach (BaseScroll _scroll in scrollsSlots) // создаёт объект для окна с информацией о свитках

        {
            if (_scroll != null)
            {
                GameObject _scrollButton = 
                    Instantiate(scrollButtonPrefab, gameObject.transform);
                _scrollButton.transform.localScale = new Vector3(1, 1, 1);
                Scroll _scrollScript = _scrollButton.GetComponent<Scroll>();
                if (_scrollScript != null )
                {
                    _scrollScript.Init(_scroll);
                }
            }
        }
        
        // The battle starts with energy at 5 out of 10.
        EnergyFloat = 5;
    }

    // Update is called once per frame
    void Update()
    {
        // With the defaults, that is 0.1 every 0.4 seconds, or 0.25 per second, so going from 5 to
        // the cap of 10 takes about 20 seconds.
        if (addManna&& Time.time > nextMannaAddTime)
        {
            nextMannaAddTime = Time.time + stepDelay;
            EnergyFloat += stepManna;
        }
    }

    public void SetMagicModificators(float _ofPlayer, float _ofEnemy)
    {
        Debug.LogFormat("Result intellgence of Player ={0}, of enemy = {1}", _ofPlayer, _ofEnemy);
        // Player intelligence 10 gives 1 - 0.2 = 0.8, so stepDelay goes from 0.4 to 0.32.
        // stepDelay is multiplied again on each call, so calling twice compounds the change.
        intelligenceModificator[0] = 1 - (2 * _ofPlayer / 100); // Влияет на промежуток времени между добавлениями маны
        stepDelay *= intelligenceModificator[0];
        // Unlike stepDelay, the enemy modifier is overwritten on each call. For example, 25 gives
        // 0.75.
        intelligenceModificator[1] = (1 - _ofEnemy / 100); // Влияет на промежуток меджу скиллами бота
        
    }
    private void OnDestroy()
    {

    }
}
