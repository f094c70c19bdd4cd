/// <summary>
/// The three places the game can be: mine, market or battle.
/// </summary>
public enum GameState {
    Mine,
    Market,
    Battle
}
