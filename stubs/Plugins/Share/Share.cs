/*
 * Stands in for the Plugin.Share package (CrossShare). The desktop has no share sheet: a shared
 * message is printed on the console and kept in CrossShare.Shared for the host or a test to read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static bool IsSupported => true;

        public static IShare Current { get; } = new ShareImplementation();

        /// <summary>
        /// Host hook: every message shared so far, oldest first.
        /// </summary>
        public static List<ShareMessage> Shared { get; } = new List<ShareMessage>();
    }

    class ShareImplementation : IShare
    {
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            lock (CrossShare.Shared)
                CrossShare.Shared.Add(message);
            Console.WriteLine($"[share] {message.Title}: {message.Text} {message.Url}");
            return Task.FromResult(true);
        }
    }
}
