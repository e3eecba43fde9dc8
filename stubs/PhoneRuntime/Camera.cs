// Stand-in for the phone's camera (Microsoft.Phone.Media.Extended): a video camera that starts when
// its visualizer gets it as source, lights its lamp, and records into the app's isolated store.
namespace Microsoft.Phone
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Media;

    /// <summary>The folder of the app's isolated store, which the camera and the store agree on.</summary>
    public static class IsolatedStore
    {
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IsolatedStore");
    }

    public class ContentReadyEventArgs : EventArgs
    {
        internal ContentReadyEventArgs(string relativePath)
        {
            RelativePath = relativePath;
        }

        public string RelativePath { get; }
    }

    public class VideoCamera
    {
        private static int recordings;
        private bool started;
        private string video;

        public event EventHandler Initialized;

        public event EventHandler<ContentReadyEventArgs> RecordingStopped;

        public event EventHandler<ContentReadyEventArgs> ThumbnailSavedToDisk;

        /// <summary>True while the camera's lamp is lit.</summary>
        public bool LampEnabled { get; set; }

        public bool IsRecording { get; private set; }

        /// <summary>Starts the camera once; as on the phone, Initialized comes from another thread.</summary>
        internal void Start()
        {
            if (!started)
            {
                started = true;
                new Thread(() => Initialized?.Invoke(this, EventArgs.Empty)) { IsBackground = true }.Start();
            }
        }

        public void StartRecording()
        {
            Directory.CreateDirectory(IsolatedStore.Folder);
            video = "video" + Interlocked.Increment(ref recordings) + ".mp4";
            File.WriteAllText(Path.Combine(IsolatedStore.Folder, video), "recorded " + DateTime.Now.ToString("o") + (LampEnabled ? " with the lamp lit" : string.Empty));
            IsRecording = true;
        }

        public void StopRecording()
        {
            if (!IsRecording)
            {
                throw new InvalidOperationException("The camera is not recording.");
            }
            IsRecording = false;
            LampEnabled = false;
            string thumbnail = Path.ChangeExtension(video, ".jpg");
            File.WriteAllText(Path.Combine(IsolatedStore.Folder, thumbnail), "thumbnail of " + video);
            RecordingStopped?.Invoke(this, new ContentReadyEventArgs(video));
            ThumbnailSavedToDisk?.Invoke(this, new ContentReadyEventArgs(thumbnail));
        }
    }

    public class CameraVisualizer : Brush
    {
        /// <summary>The camera last given with SetSource.</summary>
        public VideoCamera Source { get; private set; }

        public void SetSource(VideoCamera camera)
        {
            Source = camera;
            camera.Start();
        }
    }
}
