/*
 * Controls a particle wave that stays stopped until InitWave plays it, then destroys its object
 * after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaveLocator : MonoBehaviour
{
    private ParticleSystem ps;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        ps.Stop();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitWave(float lengthOfEffect)
    {
        Debug.Log("wave initiating");
        // The component is fetched again so this works even if it is called before Start.
        ps = GetComponent<ParticleSystem>();
        // The system is stopped first because main.duration can only be changed while it is not
        // playing.
        ps.Stop();
        var main = ps.main;
        // Duration is ten times lengthOfEffect, but the object is destroyed after 2 seconds in any
        // case.
        main.duration = lengthOfEffect * 10f;
        ps.Play();
        StartCoroutine(WaitAndDestroy());
    }

    IEnumerator WaitAndDestroy()
    {
        yield return new WaitForSeconds(2f);
        Destroy(this.gameObject);
    }
}
