/*
 * Block container holding sprites for a third, two thirds and a full artifact, plus a piece count;
 * ChangeImage only logs and does not read its argument.
 */
using UnityEngine;

public class ArtifactContainer : BlockContainer {
    [SerializeField]
    private Sprite artifactThirdSprite;
    [SerializeField]
    private Sprite artifactTwoThirdSprte;
    [SerializeField]
    private Sprite artifactFullSprite;
    [SerializeField]
    private int quantityOfPieces;

    public override void Start() { base.Start(); }
    void Update() { }

    public void ChangeImage(int piecesQty) {
        Debug.Log("Changing image");
    }
}
