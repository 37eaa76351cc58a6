/*
 * Downloads an image from a URL and saves it as name plus extension in the TaskManager folder on
 * external storage, but only when the device reports a connection.
 */
using Android.OS;
using Plugin.Connectivity;
using System;
using System.IO;
using System.Net;
using ObreRel.Droid.Services;
using ObreRel.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(Picture_Droid))]
namespace ObreRel.Droid.Services
{
    public class Picture_Droid : IPicture
    {
        public async void DownloadImage(string name, string imgurl, string exten)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    WebClient client = new WebClient();
                   
                    Uri fileUri = new Uri(imgurl);

                    // Runs after the download finishes; a failed or cancelled download writes
                    // nothing.
                    client.DownloadDataCompleted += (s, e) =>
                    {
                        if (e.Error != null || e.Cancelled)
                            return;

                        var bytes = e.Result;

                        string folder = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/TaskManager";
                     
                        // CreateDirectory does nothing if the folder already exists.
                        System.IO.Directory.CreateDirectory(folder);
                       
                         // For example, name "photo" and exten ".jpg" give TaskManager/photo.jpg.
                         name = name + exten;
                      
                        File.WriteAllBytes(Path.Combine(folder, name), bytes);
                      
                    };
                    client.DownloadDataAsync(fileUri);
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
