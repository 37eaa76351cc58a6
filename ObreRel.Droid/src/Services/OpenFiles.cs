/*
 * Opens a local file in another app and reads files from the TaskManager folder on external
 * storage. OpenAnyfile shares the file through a FileProvider content URI and lets Android pick a
 * viewer. getMimeType maps a URL's extension to a MIME type. GetFileStream loads one fixed file
 * fully into memory.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.IO;
using ObreRel.Droid.Services;
using ObreRel.Services;
using ObreRel;
using Xamarin.Forms;
using Android.Webkit;

[assembly: Dependency(typeof(OpenFiles))]

namespace ObreRel.Droid.Services
{
    public class OpenFiles : IOpenFiles
    {
        public void OpenAnyfile(string path)
        {
            try
            {
                // NoHistory drops the viewer from the back stack once the user leaves it, and
                // GrantReadUriPermission lets the viewer read the content URI.
                Intent intent = new Intent();
                // Starting from the application context needs the NewTask flag; the file is shared
                // through the app's FileProvider, as a raw file path is refused on API 24+.
                intent.SetFlags(ActivityFlags.NoHistory | ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                intent.SetAction("android.intent.action.VIEW");
                var context = Android.App.Application.Context;
                var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(path));
                // The wildcard type leaves the choice of app to the system rather than to the
                // file's extension.
                intent.SetDataAndType(uri, "*/*");
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // An ActivityNotFoundException, raised when no app accepts the intent, reaches the
                // caller.
                throw;
            }
        }
          public static string getMimeType(string url)
        {
            string type = null;
            MimeTypeMap mime = MimeTypeMap.Singleton;
            // Gives null when the extension is missing or unknown; for example, "doc/a.pdf" gives
            // "pdf", then "application/pdf".
            var extension = MimeTypeMap.GetFileExtensionFromUrl(url);
            if (extension != null)
            {
                type = mime.GetMimeTypeFromExtension(extension);
            }

            return type;
        }

        public MemoryStream GetFileStream()
        {
            string filePath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/TaskManager/", "1234567890Jane-Doe-cv.pdf");

            // The whole file is read at once; File.ReadAllBytes throws if it does not exist.
            return new MemoryStream(File.ReadAllBytes(filePath));
        }
    }
}
