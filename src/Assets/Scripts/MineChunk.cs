/*
 * Holds one depth band's generation settings, filled in by Unity serialization. Load can override
 * the two depths from a JSON save; the other fields always keep their serialized values.
 */
using UnityEngine;
using SimpleJSON;

// A band of the mine's rows, StartDepth to ReachDepth, with its block partitions.
[System.Serializable]
public class MineChunk {

    [SerializeField]
    private int startDepth;
    [SerializeField]
    private int reachDepth;
    [SerializeField]
    private int emptyHeapCapasity;
    [SerializeField]
    private int chestPossibility;
    [SerializeField]
    private BlockPartition[] partitions;

    public int StartDepth { get { return startDepth; } }
    public int ReachDepth { get { return reachDepth; } }
    public int EmptyHeapCapasity { get { return emptyHeapCapasity; } }
    public int ChestPossibility { get { return chestPossibility; } }
    /// <summary>
    /// Valid indices for GetPartitionAtIndex run from 0 to PartitionsCount - 1.
    /// </summary>
    public int PartitionsCount { get { return partitions.Length; } }

    public BlockPartition GetPartitionAtIndex(int index) {
        return partitions[index];
    }

    public void Load(string save) {
        JSONNode node = JSON.Parse(save);
        // Each depth is replaced only when its key is present in the save.
        if (node["startDepth"] != null)
            startDepth = node["startDepth"].AsInt;
        if (node["reachDepth"] != null)
            reachDepth = node["reachDepth"].AsInt;
    }
}
