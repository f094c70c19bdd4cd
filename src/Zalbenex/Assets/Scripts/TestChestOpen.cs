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
        GameObject[] receivedArray = GameObject.FindGameObjectsWithTag("Block");
        foreach (GameObject gameobject in receivedArray)
        {
            if (gameobject.GetComponent<ChestContainer>() != null)
            {
                gameobject.transform.position = new Vector3(1f, 0f, gameobject.transform.position.z);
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
