/*
 * Removes its GameObject DestroyTimer seconds later, with Update issuing the delayed Destroy on
 * every frame.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    [SerializeField]
    protected float DestroyTimer;

    void Start()
    {
    }

    void Update()
    {
        Destroy(gameObject, DestroyTimer);
    }
}
