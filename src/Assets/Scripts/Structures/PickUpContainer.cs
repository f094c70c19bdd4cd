/*
 * A spinning world pickup that hands its item to a player and then removes itself. When
 * MoveToEmptyPos is called, it glides to a new point, and the point where it last rested is the
 * position it reports to the inventory.
 */
using UnityEngine;

/// <summary>
/// Pick up container, removes if player pick up it.
/// </summary>
[System.Serializable]
public class PickUpContainer : MonoBehaviour,IPickable
{
	#region Unity methods
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
        pos = transform.position;
		speed += Random.Range(5, 10);
	}

    /// <summary>
    /// Updates the pick up container.
    /// </summary>
    void Update()
    {
        // Turns one degree about the up axis each frame, so the spin speed follows the frame rate.
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + Vector3.up);

        if (moving)
        {
            float distance = Vector3.Distance(transform.position, movePoint);
            if (distance > 0.05)
            {
                // Distance covered grows with elapsed time times moveSpeed, and dividing by
                // journeyLength gives the Lerp fraction; a 3-unit trip at speed 3 ends after about
                // one second.
                float distCovered = (Time.time - startTime) * moveSpeed;
                float fractionOfJourney = distCovered / journeyLength;
                transform.position = Vector3.Lerp(pos, movePoint, fractionOfJourney);
            }
            else
            {
                moving = false;
                pos = transform.position;
            }

        }
    }

    #endregion Unity methods

    #region Pick up
    /// <summary>
    /// Pick the Object and add to the inventory.
    /// </summary>
    public bool PickUp (Player picker)
	{
		if(pickObject != null)
		{
			// An assigned object is offered first, otherwise the block; the pickup is destroyed
			// only if the player accepted it.
			if(picker.AddNewItem(pickObject, pos))
			{
				DestroyImmediate (gameObject);
                return true;
            }
        }
        else
        {
            if (picker.AddNewItem(block, pos))
            {
                DestroyImmediate(gameObject);
                return true;
            }
        }

        return false;
    }

    #endregion //Pick up
    public void MoveToEmptyPos(Vector3 _pos)
    {
        movePoint = _pos;
        pos = transform.position;
        startTime = Time.time;
        journeyLength = Vector3.Distance(transform.position, movePoint);
        moving = true;
    }

    #region Fields

    [SerializeField]
    protected BaseBlock block;

    //Pick up object.
    [SerializeField]
	protected BaseObject pickObject;

    private Vector3 pos;
    private bool moving = false;
    private Vector3 startPos;
    public Vector3 movePoint;
    private float startTime;
    private float journeyLength;
    public float speed = 30.0f;
    private float moveSpeed = 3.0f;

    #endregion //Fields
}
