using UnityEngine.UI;

// A row of the rating window (BattlePre.OpenRatingWindow).
[System.Serializable]
public class TopPlayer {
    public Text id;
    public Text name;
    public Text rating;
}
