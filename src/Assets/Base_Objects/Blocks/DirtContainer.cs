/*
 * A block container that caches the material's _MainTex texture in Awake and otherwise defers
 * visibility and destruction to the base behaviour.
 */
using UnityEngine;

public class DirtContainer : BlockContainer
{
  [SerializeField]
  private Texture grassedTexture;

  private Texture defaultTexture;

  public override void Awake()
  {
    base.Awake();

    if (this.render.material.HasProperty("_MainTex"))
      this.defaultTexture = this.render.material.GetTexture("_MainTex");
  }

  public override void UpdateVisibility()
  {
    base.UpdateVisibility();
  }

  public override void DestroyContainer(bool byTNT = false)
  {
    base.DestroyContainer(byTNT);
  }
}
