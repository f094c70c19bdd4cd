/// <summary>
/// Lights the freshly generated mine: each block takes the light its column or an open neighbour's column lets in
/// (BlockContainer.UpdateVisibility); enclosed blocks stay dark.
/// </summary>
public static class LightForMine {

    public static void Light() {
        foreach (BlockContainer block in Mine.Instance.GetComponentsInChildren<BlockContainer>())
            block.UpdateVisibility();
    }
}
