using UnityEngine;

/// <summary>
/// The UI that places a bonus block (TNT, torch) into a free neighbour of the block it was started from;
/// its direction buttons call Place, its cancel button Cancel.
/// </summary>
public class BaseBlockPlacer : MonoBehaviour {

    private static readonly Vector3[] directions = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward };

    private BaseBlock block;
    private BlockContainer parent;

    public void Init(BaseBlock _block, Vector3 _position, BlockContainer _parent) {
        block = _block;
        parent = _parent;
    }

    public void Place(int direction) {
        Vector3 point = parent.transform.position + directions[direction];
        if (Physics.CheckSphere(point, 0.1f) || !Mine.Instance.IsPointInRange(point)) {
            Debug.Log("No free place there");
            return;
        }
        BlockContainer placed = Instantiate(block.ContainerPrefab, point, Quaternion.identity);
        placed.transform.SetParent(Mine.Instance.transform);
        placed.OnPlace();
        GameManager.Instance.LocalPlayer.PlayerHUD.bonusAbilityScript.PlayerPlacedBonusBlock(placed, -directions[direction]);
        GameManager.Instance.ResetPlacing();
    }

    public void Cancel() {
        GameManager.Instance.ResetPlacing();
    }
}
