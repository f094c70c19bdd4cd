/*
 * Plays sound clips for game events and turns the Volume, Music and SFX option values into levels
 * on an AudioMixer. Start binds each option key to its handler and then calls the handler once, so
 * the mixer matches the stored options before any change happens. Get loops the dirt or stone clip
 * list on a given AudioSource through a coroutine that plays the clips one after another. The loop
 * restarts while GameManager reports digging, and setting the public stop flag ends it at the
 * coroutine's next check.
 */
using System.Collections;

using UnityEngine;

using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioClip swipe;
    public AudioClip chest;
    public AudioClip button;
    public AudioClip dirtDestroy;
    public AudioClip stoneDestroy;
    public AudioClip blockOnPlace;
    public AudioClip explosion;
    public AudioClip buy;
    public AudioClip sharp;
    public AudioClip wood;
    public AudioClip damage;
    public AudioClip block;
    public AudioClip dodge;
    public AudioClip addFragment;
    public AudioClip[] getDirt;
    public AudioClip[] getStone;
    public AudioClip[] battleAction;
    [HideInInspector]
    public bool stop;
    [SerializeField]
    protected AudioMixer mainMixer;
    [Range(-80f, 20f)]
    [SerializeField]
    protected float minLevel;
    [Range(-80f, 20f)]
    [SerializeField]
    protected float maxLevel;
    private float volume;
    private float music;
    private float sfx;

    void Start()
    {
        OptionsManager.BindFunction("Volume", OnVolumeChanged);
        OnVolumeChanged();
        OptionsManager.BindFunction("Music", OnMusicChanged);
        OnMusicChanged();
        OptionsManager.BindFunction("SFX", OnSFXChanged);
        OnSFXChanged();
    }

    /// <summary>
    /// Clears stop before starting, so a stop left over from an earlier loop does not end the new
    /// loop on its first check.
    /// </summary>
    public void Get(AudioSource audioSource, bool dirt)
    {
        if (stop)
        {
            stop = false;
        }
        if (dirt)
        {
            StartCoroutine(GetCoroutine(audioSource, getDirt));
        }
        else
        {
            StartCoroutine(GetCoroutine(audioSource, getStone));
        }
    }

    /// <summary>
    /// Waits out each clip by adding up Time.deltaTime until the clip's length is reached, checking
    /// stop before each clip and on every frame. After the last clip it starts a fresh copy of
    /// itself if digging is still under way and stop is unset.
    /// </summary>
    IEnumerator GetCoroutine(AudioSource audioSource, AudioClip[] clips)
    {
        for (int i = 0; i < clips.Length; i++)
        {
            if (stop)
            {
                yield break;
            }
            audioSource.clip = clips[i];
            audioSource.Play();
            float clipProgress = 0f;
            while (clipProgress < clips[i].length)
            {
                if (stop)
                {
                    yield break;
                }
                yield return null;
                clipProgress += Time.deltaTime;
            }
        }
        if (GameManager.Instance.Digging && !stop)
        {
            StartCoroutine(GetCoroutine(audioSource, clips));
        }
    }

    private void OnVolumeChanged()
    {
        volume = UpdateSoundLevel(OptionsManager.GetFloatKey("Volume"));
        // The level is stored even when no mixer is assigned; only the SetFloat call is skipped.
        if (mainMixer != null)
        {
            mainMixer.SetFloat("Volume", volume);
        }
    }

    private void OnMusicChanged()
    {
        music = UpdateSoundLevel(OptionsManager.GetFloatKey("Music"));
        if (mainMixer != null)
        {
            mainMixer.SetFloat("Music", music);
        }
    }

    private void OnSFXChanged()
    {
        sfx = UpdateSoundLevel(OptionsManager.GetFloatKey("SFX"));
        if (mainMixer != null)
        {
            mainMixer.SetFloat("SFX", sfx);
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps levelStep to 0..1. For example, with minLevel -80 and maxLevel 0, a step
    /// of 0.5 gives -40 and a step of 1.5 gives 0.
    /// </summary>
    private float UpdateSoundLevel(float levelStep)
    {
        return Mathf.Lerp(minLevel, maxLevel, levelStep);
    }
}
