/*
 * Initializes Unity Ads in Start and shows a rewarded video when asked. A fully watched ad grants
 * a battle through GameManager's battle pre-screen script, and skipped or failed results are only
 * logged.
 */
using UnityEngine;

using UnityEngine.Advertisements;

public class AdvertisementView : MonoBehaviour
{
    private const string gameID = "YOUR_UNITY_ADS_GAME_ID";
    private const bool testMode = false;

    void Start()
    {
        Advertisement.Initialize(gameID, testMode);
    }


    void Update()
    {

    }
    /// <summary>
    /// The ad is shown only when the "rewardedVideo" placement reports ready. Otherwise the call
    /// only logs, and no result callback follows.
    /// </summary>
    public void ShowRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            ShowOptions options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            Debug.Log("Ads not ready");
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {

            case ShowResult.Finished:
                {
                    Debug.Log("The ad was successfully shown.");
                    // With no battle pre-screen script present, a finished ad grants nothing and
                    // only logs. IncreaseBattle gets false here, while the diamond purchase path
                    // passes true.
                    if (GameManager.Instance.battlePreScript != null)
                    {
                        GameManager.Instance.battlePreScript.IncreaseBattle(false);

                    }
                    else
                    {
                        Debug.Log("Mistake");
                    }
                    break;
                }
            case ShowResult.Skipped:
                {
                    Debug.Log("The ad was skipped before reaching the end.");
                    break;
                }
            case ShowResult.Failed:
                {
                    Debug.LogError("The ad failed to be shown.");
                    break;
                }
        }
    }
}
