// How GameManager.BeginGame enters the mine; 0 is the plain return to the mine.
public enum startType {
    NewGame = 1,
    Load = 2
}
