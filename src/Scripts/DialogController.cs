using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogController : MonoBehaviour
{
    public List<AudioClip> clips;
    AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void StartDialod()
    {
        // Integer Random.Range excludes the max, so any clip can be picked; clips must not be
        // empty.
        int rand = Random.Range(0, clips.Count);
        audioSource.clip = clips[rand];
        audioSource.Play();
    }
}
