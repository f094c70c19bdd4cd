using UnityEngine;

/// <summary>
/// The market conductor's portal.
/// </summary>
public class PortalActivator : MonoBehaviour {

    public bool ActivatePortal() {
        return false;
    }
}
