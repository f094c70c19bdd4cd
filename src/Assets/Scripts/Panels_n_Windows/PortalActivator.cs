using UnityEngine;

/// <summary>
/// The market conductor's portal: opened once the teleport is paid, then the player is asked to step through.
/// </summary>
public class PortalActivator : MonoBehaviour {

    [SerializeField]
    private GameObject portal;

    public bool ActivatePortal() {
        if (portal == null)
            return false;
        portal.SetActive(true);
        GameManager.Instance.LocalPlayer.PlayerHUD.DisplayPanels(12);
        return true;
    }
}
