/*
 * Stands in for the Plugin.SimpleAudioPlayer package (CrossSimpleAudioPlayer): one shared player.
 * The desktop plays silently: Load copies the clip into memory, Play runs for the clip's length
 * (read from its WAV header) and then raises PlaybackEnded on the main thread; Stop ends playback
 * without raising it. Playing tells the host (the phone's speaker) the length of each clip played.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer.Abstractions;
using Stubs;
using Xamarin.Forms;

namespace Plugin.SimpleAudioPlayer.Abstractions
{
    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }
}

namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();

        /// <summary>Raised when a clip starts playing, with its length.</summary>
        public static event Action<TimeSpan> Playing;

        internal static void OnPlaying(TimeSpan length) => Playing?.Invoke(length);
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] clip;
        CancellationTokenSource playing;

        public event EventHandler PlaybackEnded;

        public bool Load(Stream audioStream)
        {
            Stop();
            if (audioStream == null)
            {
                clip = null;
                return false;
            }
            using (var copy = new MemoryStream())
            {
                audioStream.CopyTo(copy);
                clip = copy.ToArray();
            }
            return true;
        }

        public void Play()
        {
            if (clip == null)
                return;
            Stop();
            var run = new CancellationTokenSource();
            playing = run;
            var duration = Wav.Duration(clip);
            CrossSimpleAudioPlayer.OnPlaying(duration);
            Task.Delay(duration, run.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (playing != run)
                        return;
                    playing = null;
                    PlaybackEnded?.Invoke(this, EventArgs.Empty);
                });
            });
        }

        public void Stop()
        {
            var run = playing;
            playing = null;
            run?.Cancel();
        }
    }
}
