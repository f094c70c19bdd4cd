/// <summary>
/// Names three stats, numbered 0 to 2 in declaration order.
/// </summary>
public enum Stat {
    Power,
    Dexterity,
    Intelligence
}
