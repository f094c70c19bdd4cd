/// <summary>
/// The tool kinds; BaseBlock.BreakTool names the one a block needs.
/// </summary>
public enum ToolType {
    Pickaxe,
    Shovel,
    Axe
}
