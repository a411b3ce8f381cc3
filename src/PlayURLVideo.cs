/*
 * Points a VideoPlayer at a file in the streaming assets folder and starts it once, raising
 * onVideoStarted before playback. When the player reports an error, it logs the message and raises
 * onVideoError. With playOnStart off, Start only sets the path and subscribes the handlers.
 */
using System.IO;
using PellaNix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

// Play a video from the streaming assets folder on demand.
[RequireComponent(typeof(VideoPlayer))]
public class PlayURLVideo : MonoBehaviour
{
    VideoPlayer videoPlayer;
    [SerializeField] string videoName;
    [SerializeField] bool playOnStart;
    public UnityEvent onVideoStarted;
    public UnityEvent onVideoError;
    bool played;

    void Awake()
    {
        videoPlayer = GetComponent<VideoPlayer>();
    }

    void Start()
    {
        videoPlayer.url = Path.Combine(Application.streamingAssetsPath, videoName);
        videoPlayer.prepareCompleted += PlayVideo;
        videoPlayer.errorReceived += OnVideoError;

        if (playOnStart)
        {
            videoPlayer.Prepare();
            // PlayVideo is also scheduled, so playback starts even if preparing fails.
            Utilities.Delay(1.5f, () => PlayVideo(videoPlayer));
        }
    }

    void PlayVideo(VideoPlayer player)
    {
        // The played flag lets whichever comes first, prepareCompleted or the delayed call, start
        // playback; the other call does nothing.
        if (!played)
        {
            played = true;
            onVideoStarted?.Invoke();
            videoPlayer.Play();
        }
    }

    void OnVideoError(VideoPlayer player, string message)
    {
        Debug.Log(message);
        onVideoError?.Invoke();
    }
}
