using UnityEngine;

[System.Serializable]
public class BaseBlock : BaseObject {

    [SerializeField]
    private BlockContainer containerPrefab;
    [SerializeField]
    private PickUpContainer pickupContainerPrefab;
    [SerializeField]
    private bool couldBreak = true;
    [SerializeField]
    private ToolType breakTool;
    // Seconds to break, by ToolMaterial (index 0 = bare hand or a wrong tool).
    [SerializeField]
    private float[] resistance;
    // The drop only falls when the block is broken with its own tool.
    [SerializeField]
    private bool dropNeedsTool;

    public BlockContainer ContainerPrefab { get { return containerPrefab; } }
    public PickUpContainer PickupContainerPrefab { get { return pickupContainerPrefab; } }
    public bool CouldBreak { get { return couldBreak; } }
    public ToolType BreakTool { get { return breakTool; } }

    public float GetResistance(ToolMaterial material) {
        if (resistance.Length == 0)
            return 1f;
        return resistance[Mathf.Clamp((int)material, 0, resistance.Length - 1)];
    }

    public bool CanDropPickUp(BaseTool tool) {
        return !dropNeedsTool || (tool != null && tool.Type == breakTool);
    }
}
