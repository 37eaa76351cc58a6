/*
 * Stands in for the Plugin.AudioRecorder package (AudioRecorderService). The desktop has no
 * microphone: a recording is the next file the host gives through Stubs.HostFiles (copied as the
 * recording), or, when none is given, silence as long as the recording ran. The recording is
 * written to <HostFiles.Folder>/recording.wav when it stops: by StopRecording, after
 * TotalAudioTimeout when StopRecordingAfterTimeout is set, or, for silence, after
 * AudioSilenceTimeout when StopRecordingOnSilence is set.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        readonly object gate = new object();
        TaskCompletionSource<string> recording;
        CancellationTokenSource timeouts;
        string givenFile;
        DateTime startedAt;
        string filePath;

        public bool StopRecordingOnSilence { get; set; }
        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan AudioSilenceTimeout { get; set; } = TimeSpan.FromSeconds(2);

        public bool IsRecording
        {
            get { lock (gate) return recording != null; }
        }

        /// <summary>
        /// Starts recording. The returned task gives, once the recording stops, the inner task
        /// that completes with the recording's file path.
        /// </summary>
        public Task<Task<string>> StartRecording()
        {
            lock (gate)
            {
                if (recording != null)
                    return Task.FromResult(recording.Task);
                HostFiles.TryTake(out givenFile);
                startedAt = DateTime.UtcNow;
                recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                timeouts = new CancellationTokenSource();
                var stopAfter = TimeSpan.MaxValue;
                if (StopRecordingAfterTimeout)
                    stopAfter = TotalAudioTimeout;
                if (StopRecordingOnSilence && givenFile == null && AudioSilenceTimeout < stopAfter)
                    stopAfter = AudioSilenceTimeout;
                if (stopAfter != TimeSpan.MaxValue)
                {
                    var current = recording;
                    Task.Delay(stopAfter, timeouts.Token).ContinueWith(t =>
                    {
                        if (!t.IsCanceled)
                            Finish(current);
                    });
                }
                return Task.FromResult(recording.Task);
            }
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            TaskCompletionSource<string> current;
            lock (gate)
                current = recording;
            if (current != null)
                Finish(current);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A new stream at the start of the last recording on every call; null before any.
        /// </summary>
        public Stream GetAudioFileStream()
        {
            lock (gate)
                return filePath == null ? null : File.OpenRead(filePath);
        }

        void Finish(TaskCompletionSource<string> current)
        {
            string path;
            lock (gate)
            {
                if (recording != current)
                    return;
                timeouts.Cancel();
                path = Path.Combine(HostFiles.CreateFolder(null), "recording.wav");
                if (givenFile != null)
                    File.Copy(givenFile, path, true);
                else
                    Wav.WriteSilence(path, DateTime.UtcNow - startedAt);
                filePath = path;
                recording = null;
            }
            current.TrySetResult(path);
        }
    }
}
