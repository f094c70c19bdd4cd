/// <summary>
/// Something a player can pick up, answering with a bool.
/// </summary>
public interface IPickable {
    bool PickUp(Player player);
}
