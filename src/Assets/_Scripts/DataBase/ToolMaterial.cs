// 0 is the bare hand (BaseBlock.GetResistance(0)).
public enum ToolMaterial {
    Hand,
    Wood,
    Stone,
    Iron,
    Diamond
}
