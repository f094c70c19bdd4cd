/// <summary>
/// A battle's stage: not begun, being fought, or over.
/// </summary>
public enum BattleState {
    NotStarted,
    InProgress,
    Finished
}
