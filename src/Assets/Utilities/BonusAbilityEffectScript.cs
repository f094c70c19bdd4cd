/*
 * Carries out a one-shot bonus ability at its own position, chosen by AbilityInit's type code: 1
 * blasts a line of blocks, 2 turns this object into a magic torch, and 3 marks nearby chests and
 * emits a locator wave. Strength comes from GameManager's ability level and sets the blast length,
 * the torch strength and the locator radius. The light and locator paths destroy this object when
 * they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusAbilityEffect : MonoBehaviour
{
    private int effectType;
    private int effectStrength;
    private Vector3 effectDirection;
    public GameObject waveEffect;
    public GameObject detectedChestMark;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    /// <summary>
    /// A zero _dir leaves effectDirection as it was, so the blast goes straight down unless a
    /// direction was set before.
    /// </summary>
    public void AbilityInit(int _abilityType, Vector3 _dir) {
        effectStrength = GameManager.Instance.bonusAbilityStrengthLevel;
        if (_dir != Vector3.zero) {
            effectDirection = _dir;
        }
        

        switch (_abilityType) {
                case 1: //Explosion
                    MakeExplosionBlocks();
                    break;
                case 2: //Light
                    MakeLight();
                    break;
                case 3: //Locator
                    MakeLocator();
                    break;
            } 
        
    }

    private void MakeExplosionBlocks() {
        
        // Blast length is 4 plus strength, measured from one unit behind this object; at strength
        // 2, every collider within 6 units along the direction is hit.
        float explosionRange = 4 + effectStrength;
        Vector3 direction = Vector3.down;

        if (effectDirection != Vector3.zero) {
            direction = effectDirection;
        }

        Vector3 sphereOrigin = transform.position - direction;
        RaycastHit[] hits = Physics.RaycastAll(sphereOrigin, direction, explosionRange);

        if (hits.Length > 0)
        {
            GameObject[] blocksToDestroy = new GameObject[hits.Length];
            for (int i = 0; i < hits.Length; ++i)
            {
                blocksToDestroy[i] = hits[i].transform.gameObject;
            }
            StartCoroutine(WaitAndDestroy(blocksToDestroy));
        }
    }

    /// <summary>
    /// After 0.75 s, destroys the hit blocks that still exist with byTNT set, so pickups drop
    /// regardless of tool and no dig credit is given; ObjectIDs 18, 16 and 19 are skipped.
    /// </summary>
    private IEnumerator WaitAndDestroy(GameObject[] blocksToDestroy) {
        yield return new WaitForSeconds(.75f);

        for (int i = 0; i < blocksToDestroy.Length; ++i)
        {
            if (blocksToDestroy[i] != null)
            {
                BlockContainer blockContainer = blocksToDestroy[i].transform.GetComponent<BlockContainer>();
                if(blockContainer != null && blockContainer.Block.ObjectID != 18 && blockContainer.Block.ObjectID != 16 && blockContainer.Block.ObjectID != 19)
                {
                    blockContainer.DestroyContainer(true);
                }
            }
        }
    }

    /// <summary>
    /// Hands this object over from its block script to its TorchContainer, which places a magic
    /// torch at the current strength.
    /// </summary>
    private void MakeLight() {
        this.gameObject.GetComponent<BlockContainer>().enabled = false;
        TorchContainer torch = this.gameObject.GetComponent<TorchContainer>();
        torch.enabled = true;
        torch.PlaceMagicTorch(effectStrength);
        Destroy(this.gameObject);
    }

    private void MakeLocator() {
        // Radius is strength plus 3. Chests are matched by exact type and marked at z=-1, and
        // every container found is relit.
        RaycastHit[] hits = Physics.SphereCastAll(this.transform.position, effectStrength + 3, Vector3.forward, 0);
        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].transform != null)
            {
                BlockContainer blockContainer = hits[i].transform.GetComponent<BlockContainer>();
                if (blockContainer != null && blockContainer.GetType() == typeof(ChestContainer))
                {
                    Vector3 markPos = new Vector3(blockContainer.transform.position.x, blockContainer.transform.position.y, -1.0f);
                    Instantiate(this.detectedChestMark, markPos, Quaternion.identity);

                }
                if (blockContainer != null)
                {
                    blockContainer.UpdateVisibility();
                }
            }
        }
        StartCoroutine(StartWave());

    }

    /// <summary>
    /// The wave starts 0.2 s after marking, and this object is destroyed once it has spawned.
    /// </summary>
    private IEnumerator StartWave() 
    {
        yield return new WaitForSeconds(.2f);

        GameObject wave;
        WaveLocator locatorScript;

        wave = Instantiate(this.waveEffect, this.transform.position, Quaternion.identity);
        locatorScript = wave.GetComponent<WaveLocator>();


        if (locatorScript != null)
        {
            locatorScript.InitWave(effectStrength);
        }
        else
        {
            Debug.Log("No locator script");
        }

        Destroy(this.gameObject);
    }
}
