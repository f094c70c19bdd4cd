/*
 * A battle button for one BaseScroll. Init must run first: it stores the scroll, sets the icon and
 * the energy cost text, and caches CombatManager, which ChangeEnergy depends on. Update turns the
 * button on or off by comparing ScrollsManager's energy with the cost, and keeps it off while no
 * battle is running. ChangeEnergy spends the energy, starts the effect, applies the damage as the
 * player's side, and plays the sound 0.2 seconds later.
 */
using UnityEngine;

using UnityEngine.UI;

using System.Collections;

using System.Collections.Generic;

public class Scroll : MonoBehaviour
{

    public BaseScroll BaseScroll
    {
        get {
            return baseScroll;
        }
        set {
            baseScroll = value;
        }
    }

    //===================
    // Поля
    private CombatManager combatManager;
    public Image buttonImage;
    public Button button;
    public Text scrollEnergy;

    private BaseScroll baseScroll;

    public void ChangeEnergy()
    {
        // The comparison is strict, so energy must exceed the cost. For example, a cost of 3 needs
        // at least 3.1 with the 0.1 regeneration step; at exactly 3.0 nothing happens.
        if (ScrollsManager.Instance.EnergyFloat > baseScroll.energy)
        {
            ScrollsManager.Instance.ChangeEnergy(baseScroll.energy);
            StartCoroutine(SoundPlay());
            combatManager.StartScrollEffect(BaseScroll.FX, baseScroll.endFX, baseScroll.activeTime, baseScroll.typeScroll, baseScroll.skyFX, baseScroll.stan);
            combatManager.ScrollDamage(false, baseScroll);
            
        }

    }

    /// <summary>
    /// Uses the single shared AudioSource on MainCanvasObjects, so a later scroll's sound replaces
    /// the current one.
    /// </summary>
    private IEnumerator SoundPlay()
    {
        yield return new WaitForSeconds(.2f);
        MainCanvasObjects.Instance.scrollSoound.clip = baseScroll.sound;
        MainCanvasObjects.Instance.scrollSoound.Play();
    }

    void Awake()
    {

    }

    public void Init(BaseScroll _scroll)
    {
        BaseScroll = _scroll;
        buttonImage.sprite = _scroll.Icon;
        scrollEnergy.text = baseScroll.energy.ToString();
        combatManager = CombatManager.Instance;


    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (baseScroll != null && button != null)
        {
            // When energy equals the cost, neither branch applies and the button keeps its
            // previous state. While battleStart is false, the button is always turned off.
            if ((ScrollsManager.Instance.EnergyFloat < baseScroll.energy && button.interactable) || CombatManager.Instance.battleStart == false)
            {
                button.interactable = false;               
            }
            else if (ScrollsManager.Instance.EnergyFloat > baseScroll.energy && !button.interactable)
            {
                button.interactable = true;                
            }
        }
    }
}
