using System.Collections.Generic;

// The saved blocks of one block ID (MineSave.blockParams).
[System.Serializable]
public struct Params {
    public int blockID;
    public List<BlockContainerParams> block;
}
