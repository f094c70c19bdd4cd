using UnityEngine;

// A share of one block kind in a mine chunk: MinLimit..MaxLimit percent of its blocks, in heaps of HeapCapacity.
[System.Serializable]
public class BlockPartition {

    [SerializeField]
    private int blockID;
    [SerializeField]
    private int minLimit;
    [SerializeField]
    private int maxLimit;
    [SerializeField]
    private int heapCapacity;

    public int BlockID { get { return blockID; } }
    public int MinLimit { get { return minLimit; } }
    public int MaxLimit { get { return maxLimit; } }
    public int HeapCapacity { get { return heapCapacity; } }
}
