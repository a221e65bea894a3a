/*
 * Shows Unity Ads when the event system asks for one. Start registers the listeners, and the first
 * OnGameOver initialises the SDK with precaching enabled. OnAdvertisement then shows an ad with
 * the game paused.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;

public class Ads : MonoBehaviour {
    private bool m_Initialized = false;

    public bool supportedDevice {
        get { return true; }
    }

    [Events.Listen("OnGameOver")]
    public void OnGameOver(object[] parameters) {
        // The SDK is initialised once, at the first game over; OnAdvertisement shows an ad only if
        // one is already loaded by then.
        if (m_Initialized) return;
        if (Advertisement.isSupported && this.supportedDevice) {
            Advertisement.allowPrecache = true;
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
            m_Initialized = true;
        } else {
            Debug.Log("Platform not supported");
        }
    }

    void Start()
    {
        Events.EventManager.Initialize(this);
    }

    [Events.Listen("OnAdvertisement")]
    public void OnAdvertisement(object[] parameters) {
        // If no ad is ready, the request is dropped rather than queued, and the result callback
        // only logs the outcome.
        if (Advertisement.isReady(null)) {
            var options = new ShowOptions { pause = true, resultCallback = result => {
                Debug.Log(result.ToString());
                } };
            Advertisement.Show(null, options);
        }
    }
}
