using UnityEngine;
using UnityEngine.UI;
using Chessrunner;
using Events;

public class Eplay : MonoBehaviour
{
    public static bool s_ReadyForRecording;
    public static string s_ThumbnailPath;

    public GameState m_GameState;

    void Awake()
    {
        EventManager.Initialize(this);
    }

    void Start()
    {
        // Initialize Everyplay SDK and obtain required object references.
        Everyplay.Initialize();

        // Every time a video is successfully recorded, cache the latest thumbnail immediately.
        // This ensures we always have an up-to-date thumbnail even if the user shares
        // a video that they have not watched beforehand.
        Everyplay.ReadyForRecording += OnReadyForRecording;
        Everyplay.ThumbnailReadyAtFilePath += ThumbnailReadyAtFilePathDelegate;

        // Use these delegates to add video recording and replay event handler functions.
        Everyplay.RecordingStarted += HandleRecordingStarted;
        Everyplay.RecordingStopped += HandleRecordingStopped;
    }
    
    void OnDisable()
    {
        Everyplay.StopRecording();
        // Unsubscribes the static SDK events so a disabled instance receives no callbacks.
        Everyplay.ReadyForRecording -= OnReadyForRecording;
        Everyplay.ThumbnailReadyAtFilePath -= ThumbnailReadyAtFilePathDelegate;
        Everyplay.RecordingStarted -= HandleRecordingStarted;
        Everyplay.RecordingStopped -= HandleRecordingStopped;
    }

    [Listen("OnGameStart")]
    public void OnGameStart(object[] parameters)
    {
        m_GameState = (GameState)parameters[0];
    }

    void HandleRecordingStopped()
    {
        Debug.Log("Recording stopped");
    }

    void HandleRecordingStarted()
    {
        Debug.Log("Recording started");
    }

    // Delegate for storing thumbnail file path when it's correctly cached.
    public void ThumbnailReadyAtFilePathDelegate(string filePath)
    {
        s_ThumbnailPath = filePath;
    }

    // Successful thumbnail loading from cached path.
    public void ThumbnailSuccess(Texture2D texture)
    {
        // Assuming the thumbnail is in a GameObject called "Everyplaythumb",
        // set its texture to the loaded one.
        GameObject go = GameObject.Find("Everyplaythumb");
        if (go != null)
        {
            RawImage rimage = go.GetComponent<RawImage>();

            RectTransform rectTransform = go.GetComponent<RectTransform>();
            Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
            Rect adjustedRect = RectTransformUtility.PixelAdjustRect(rectTransform, canvas);

            rimage.texture = texture;
            // Textures wider than the target are cropped around the centre on both axes; otherwise
            // only height is cropped and full width kept.
            if (texture.width > adjustedRect.width)
            {
                // The uv offset is half the overflow as a fraction; a 200 wide texture in a 100
                // wide rect gives offset 0.25 and width 0.5.
                var diffx = (texture.width * 0.5f - adjustedRect.width * 0.5f) / texture.width;
                var diffy = (texture.height * 0.5f - adjustedRect.height * 0.5f) / texture.height;
                var sx = adjustedRect.width / texture.width;
                var sy = adjustedRect.height / texture.height;
                rimage.uvRect = new Rect(diffx, diffy, sx, sy);
            }
            else {
                var diffy = (texture.height * 0.5f - adjustedRect.height * 0.5f) / texture.height;
                var sy = adjustedRect.height / texture.height;
                rimage.uvRect = new Rect(0f, diffy, 1f, sy);
            }
        }
    }

    // Failed thumbnail loading from cached path.
    public void ThumbnailError(string error)
    {
        Debug.Log("Thumbnail loading failed: " + error);
    }

    public void ShowThumbnailToTheUserInTheUI()
    {
        // Load a thumbnail from the cached file and display it in the UI.
        Everyplay.LoadThumbnailFromFilePath(s_ThumbnailPath, ThumbnailSuccess, ThumbnailError);
    }

    // Everyplay.ReadyForRecording delegate function.
    public void OnReadyForRecording(bool enabled)
    {
        Debug.Log("Ready for recording: " + enabled);
        s_ReadyForRecording = enabled;
    }

    [Listen("OnPieceMoved")]
    public void OnPieceMoved(object[] parameters)
    {
        // Stays false until the SDK reports it is ready for recording.
        if (!s_ReadyForRecording) return;

        // Every move while recording is available schedules another start one second later.
        Invoke("StartRecording", 1f);
    }

    public void StartRecording()
    {
        Everyplay.StartRecording();
    }

    [Listen("OnCleanupGame")]
    public void OnCleanupGame(object[] parameters)
    {
        // Metadata goes on before StopRecording so it is attached to this recording.
        Everyplay.SetMetadata("level", m_GameState.m_Level);
        Everyplay.SetMetadata("score", m_GameState.m_Points);

        Everyplay.StopRecording();
        ShowThumbnailToTheUserInTheUI();

        // Hides the replay button on devices without recording support; Find does not see it once
        // a cleanup before has hidden it.
        if (!Everyplay.IsSupported())
        {
            GameObject replay = GameObject.Find("Replay");
            if (replay != null) replay.SetActive(false);
        }
    }
    
    public void PlayRecording()
    {
        // The analytics listener logs the replay before playback starts.
        EventManager.Trigger("OnReplayVideo", null);
        Everyplay.PlayLastRecording();
    }
}
