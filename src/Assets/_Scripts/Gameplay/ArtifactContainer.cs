using UnityEngine;

public class ArtifactContainer : BlockContainer {
    [SerializeField]
    private Sprite artifactThirdSprite;
    [SerializeField]
    private Sprite artifactTwoThirdSprte;
    [SerializeField]
    private SerializeField artifactFullSprite;
    [SerializeField]
    private int quantityOfPieces;

    void Start() { }
    void Update() { }

    public void ChangeImage(int piecesQty) {
        Debug.Log("Changing image");
    }
}
