/*
 * Test buttons that move every chest block, give the local player two unassigned stat points, or
 * send 500 diamonds through the network manager.
 */
using UnityEngine;

public class TestChestOpen : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void PressedOpenFindAllChests()
    {
        GameObject[] blocks = GameObject.FindGameObjectsWithTag("Block");
        foreach (GameObject block in blocks)
        {
            if (block.GetComponent<ChestContainer>() != null)
            {
                // Only x and y are replaced, so each chest moves to x=1, y=0 and keeps its own z.
                block.transform.position = new Vector3(1f, 0f, block.transform.position.z);
            }
        }
    }

    public void TestStatIncrease()
    {
        GameManager.Instance.LocalPlayer.AssignUnussedPoints(2);
    }
    public void TestDiamondAdd()
    {
        NetworkManager.Instance.SendDiamonds(500, false);
    }
}
