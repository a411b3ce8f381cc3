// Stand-in for Unity's VideoPlayer: nothing is shown; Prepare checks the file at url on the next frame.
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;

        public string url;
        public bool isPlaying { get; private set; }
        bool preparing;

        public void Prepare()
        {
            preparing = true;
        }

        /// <summary>
        /// Play here only sets isPlaying and logs, unlike Unity, which decodes and renders the
        /// video.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            Debug.Log($"[Video] play {url}");
        }

        void Update()
        {
            if (!preparing) return;
            preparing = false;
            if (File.Exists(url))
            {
                prepareCompleted?.Invoke(this);
            }
            else
            {
                errorReceived?.Invoke(this, $"VideoPlayer cannot read file {url}");
            }
        }
    }
}
