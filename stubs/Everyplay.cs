// A stand-in for Everyplay, the gameplay recording and sharing service, not the service itself: it
// records no video, but keeps whether a recording runs and its metadata, and raises the events the
// game subscribes, so the game's whole recording flow runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Everyplay
{
    static bool s_Ready, s_Recording;
    static Dictionary<string, object> s_Metadata = new Dictionary<string, object>();
    static Dictionary<string, object> s_LastRecording;
    static string s_ThumbnailPath;
    static int s_Recordings;
    static Action<bool> s_ReadyForRecording;

    /// <summary>
    /// Once initialised, a handler that subscribes is answered that recording is ready, as the
    /// real service answers some time after Initialize.
    /// </summary>
    public static event Action<bool> ReadyForRecording
    {
        add
        {
            s_ReadyForRecording += value;
            if (s_Ready) value(true);
        }
        remove { s_ReadyForRecording -= value; }
    }

    public static event Action<string> ThumbnailReadyAtFilePath;
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;

    public static void Initialize()
    {
        s_Ready = true;
        if (s_ReadyForRecording != null) s_ReadyForRecording(true);
    }

    /// <summary>
    /// Whether the device records; a test sets it false for a device without recording.
    /// </summary>
    public static bool s_Supported = true;

    public static bool IsSupported() { return s_Supported; }

    public static void StartRecording()
    {
        if (s_Recording) return;
        s_Recording = true;
        s_Metadata = new Dictionary<string, object>();
        if (RecordingStarted != null) RecordingStarted();
    }

    public static void SetMetadata(string key, object value) { s_Metadata[key] = value; }

    public static void StopRecording()
    {
        if (!s_Recording) return;
        s_Recording = false;
        s_LastRecording = s_Metadata;
        s_ThumbnailPath = "everyplay-thumbnail-" + ++s_Recordings + ".png";
        if (RecordingStopped != null) RecordingStopped();
        if (ThumbnailReadyAtFilePath != null) ThumbnailReadyAtFilePath(s_ThumbnailPath);
    }

    public static void PlayLastRecording()
    {
        if (s_LastRecording == null)
            Debug.Log("Everyplay: there is no recording to play");
        else
            Debug.Log("Everyplay: plays the last recording (" + string.Join(", ", s_LastRecording.Select(p => p.Key + " " + p.Value)) + ")");
    }

    /// <summary>
    /// A blank texture for the thumbnail path it gave out; an error for any other path.
    /// </summary>
    public static void LoadThumbnailFromFilePath(string path, Action<Texture2D> onSuccess, Action<string> onError)
    {
        if (path != null && path == s_ThumbnailPath)
            onSuccess(new Texture2D(320, 180));
        else
            onError("no thumbnail at " + path);
    }
}
