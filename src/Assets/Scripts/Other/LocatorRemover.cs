/*
 * Fades out the SpriteRenderer on a child named "Image" and then destroys the whole object. Start
 * finds that sprite and starts a coroutine that waits timeOfHidingStart seconds, and only then
 * does Update begin lowering the alpha.
 */
using System.Collections;

using UnityEngine;

public class LocatorRemover : MonoBehaviour
{
    private SpriteRenderer chestImage;
    private bool startfading;
    private Color imageColor;
    private float timeOfHidingStart = 3f;

    // Use this for initialization
    void Start()
    {

        Transform imageTransform = gameObject.transform.FindChild("Image");
        GameObject imageObject = imageTransform != null ? imageTransform.gameObject : null;
        if (imageObject != null)
        {
            chestImage = imageObject.GetComponent<SpriteRenderer>();
        }

        // With no sprite found, the coroutine never starts, so the object is never faded or
        // destroyed.
        if (chestImage != null)
        {
            StartCoroutine(WaitAndHide());
            imageColor = chestImage.color;
        }
        else
        {
            Debug.Log("No image found");
        }
    }

    void Update()
    {
        if (startfading)
        {
            // Alpha drops by 0.2 per second. From full opacity the fade takes about 5 seconds, so
            // the object goes roughly 8 seconds after Start.
            imageColor.a -= 0.2f * Time.deltaTime;
            if (imageColor.a > 0)
            {
                chestImage.color = imageColor;
            }
            else
            {
                // Once alpha reaches zero or below, that last value is never applied; the object
                // is destroyed instead.
                Destroy(gameObject);
            }
        }
    }

    IEnumerator WaitAndHide()
    {
        yield return new WaitForSeconds(timeOfHidingStart);
        startfading = true;

    }

}
