/*
 * Extends the item asset with spell-scroll data: effect prefabs, sound, attack or defence kind,
 * one-time or repeated damage, energy cost, timings and tray sprites. ScrollStrength stores a
 * plain value, and its setter also writes a log line.
 */
using UnityEngine;

[System.Serializable]
public class BaseScroll : BaseObject {

    public enum Type {
        Attack,
        Def
    }
    public enum TypeDamage {
        OneTime,
        Repeatedly
    }
    public GameObject FX;
    public GameObject endFX;
    public AudioClip sound;
    public Type typeScroll = Type.Attack;
    public TypeDamage typeDamage = TypeDamage.OneTime;
    public string description;
    public Sprite[] trayImages;

    public int energy;
    public float scrollDamage;
    public float activeTime;
    public float coolDown;
    public float stan;
    public bool skyFX;
    private int scrollStrength = 0;

    public int ScrollStrength {
        get {
            return scrollStrength;
        }
        set {
            scrollStrength = value;
            Debug.Log("Change image");
        }
    }

}
