/*
 * Not a package: the one place where the desktop host hands files to the stand-ins that would
 * otherwise ask the phone's camera, gallery, file browser, microphone or QR camera. The host
 * queues a path with Give; the next picker, photo, recording or scan that asks takes it. Folder is
 * where stand-ins write what a phone would store (taken photos, recordings).
 */
using System.Collections.Concurrent;
using System.IO;

namespace Stubs
{
    public static class HostFiles
    {
        static readonly ConcurrentQueue<string> files = new ConcurrentQueue<string>();

        /// <summary>
        /// Folder for files the stand-ins create; the host points it at its data folder.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "obrerel-stubs");

        /// <summary>
        /// Queues a file for the next picker, camera, recorder or scanner that asks for one.
        /// </summary>
        public static void Give(string path)
        {
            files.Enqueue(Path.GetFullPath(path));
        }

        /// <summary>
        /// Takes the next queued file; false when the host has given none (the user cancelled).
        /// </summary>
        public static bool TryTake(out string path)
        {
            return files.TryDequeue(out path);
        }

        internal static string CreateFolder(string sub)
        {
            var dir = string.IsNullOrEmpty(sub) ? Folder : Path.Combine(Folder, sub);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
