/*
 * Destroys its GameObject three seconds after each enable, through a coroutine that calls Disable;
 * Disable logs and destroys, and it can also be called directly.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

public class BattleWithBot : MonoBehaviour
{
    void Start()
    {
    }
    void Update()
    {
    }
    public void Disable()
    {
        Debug.Log("Change method");
        Destroy(gameObject);
    }

    void OnEnable()
    {
        StartCoroutine(DestroyThis());
    }

    IEnumerator DestroyThis()
    {
        yield return new WaitForSeconds(3);
        Disable();

    }

}
