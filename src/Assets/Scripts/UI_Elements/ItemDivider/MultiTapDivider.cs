/*
 * A click anywhere on this frame ends the HUD's multi-tap dividing mode; Init and the Unity
 * callbacks are empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MultiTapDivider : MonoBehaviour, IPointerClickHandler
{
    public MultiTapDivider()
    {

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void Init(InventorySlotItem _item)
    {

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log(" Dobule Clicked divider frame ");
        GameManager.Instance.LocalPlayer.PlayerHUD.StopMultiTapDividing();
    }

}
