using System.Collections.Generic;

// One entry of a saved inventory: an object ID and the saved objects with that ID.
[System.Serializable]
public class Inventory {
    public int objectID;
    public List<SerializedBaseObject> objects = new List<SerializedBaseObject>();
}
