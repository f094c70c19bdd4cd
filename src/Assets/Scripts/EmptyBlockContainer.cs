using UnityEngine;

/// <summary>
/// Empty block container for generating convenient block grid.
/// </summary>
public class EmptyBlockContainer : BlockContainer
{

    #region Unity methods

    /// <summary>
    /// Start this instance.
    /// </summary>
    public override void Start()
    {
        base.Start();
    }

    #endregion //  Unity methods

    #region Common methods

    /// <summary>
    /// Initialize block visibility.
    /// </summary>
    public override void InitVisibility()
    {
        // An empty cell at the starting height is removed at once instead of kept invisible;
        // callers must not touch it afterwards.
        if (transform.position.y == Mine.Instance.StartHeight)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            this.Visibility = 0f;
            this.HasFirstUpdate = false;
        }
    }

    /// <summary>
    /// Updates the visibility.
    /// </summary>
    public override void UpdateVisibility()
    {
        // Any visibility update removes the empty container, flagged as not destroyed by TNT.
        DestroyContainer(false);   
    }

    #endregion  // Common methods

}
