/*
 * Spawns a flying icon when the player picks up an object. The object's world position is
 * projected to screen space, and a copy of the prefab is placed there under the local player's
 * HUD. An IconMoving component is then given the inventory icon position captured in Start as its
 * target. Start must run before PlayerPickingObject, or that target stays at the zero vector.
 */
using UnityEngine;

public class ItemPickUpDisplay : MonoBehaviour
{

    private Camera mainCamera;

    public Transform inventoryIcon;

    private Vector3 invetoryIconPosition;

    private Vector3 iconStartPos;

    public GameObject movingIconPrefab;

    private GameObject movingIcon;

    // Use this for initialization
    void Start()
    {
        mainCamera = Camera.main;

        invetoryIconPosition = (inventoryIcon.GetComponent<RectTransform>()).position;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void PlayerPickingObject(Vector3 _pickingObjectWorldPos, BaseObject _baseObj)
    {

        if (mainCamera != null)
        {
            iconStartPos = mainCamera.WorldToScreenPoint(_pickingObjectWorldPos);

            movingIcon = Instantiate(movingIconPrefab);

            movingIcon.GetComponent<UnityEngine.UI.Image>().sprite = _baseObj.Icon;

            movingIcon.transform.SetParent(GameManager.Instance.LocalPlayer.PlayerHUD.transform, false);
            // First sibling is drawn before the HUD's other children, so the flying icon sits
            // behind them.
            movingIcon.transform.SetAsFirstSibling();
            movingIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);

            movingIcon.GetComponent<RectTransform>().position = iconStartPos;

            IconMoving move = movingIcon.AddComponent<IconMoving>();

            move.Init(invetoryIconPosition);
        }

    }


}
