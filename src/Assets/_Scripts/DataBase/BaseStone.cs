/*
 * Item subclass that adds a Fire, Cold or Poison nature enum; Start and Update are empty.
 */
using UnityEngine;

public class BaseStone : BaseObject {
    public enum Nature {
        Fire,
        Cold,
        Poison
    }

    void Start() {

    }

    void Update() {

    }
}
