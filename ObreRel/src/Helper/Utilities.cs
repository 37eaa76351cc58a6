using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.Helper
{
    /// <summary>
    /// Settings and small helpers shared by the pages: the server address, the signed-in user,
    /// photos as base64 text, streams and bytes, permissions and e-mail checks.
    /// </summary>
    public static class Utilities
    {
        static SQlLiteMobileUser sqlLiteMobileUser;

        /// <summary>
        /// Base address of the company server, ending with "/"; taken from the OBREREL_API_URL
        /// setting.
        /// </summary>
        public static string API_URL
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("OBREREL_API_URL");
                return string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080/" : url;
            }
        }

        /// <summary>
        /// The signed-in user. One object is shared, so changes made through it (language, token)
        /// reach the object that is later saved. While no user is stored it is an unsaved user
        /// that only carries the chosen language; when the stored user changes (log in, log out)
        /// the shared object follows it.
        /// </summary>
        public static SQlLiteMobileUser SQlLiteMobileUser
        {
            get
            {
                var stored = SQlLiteDataSource.SQlLiteDataSourceTon.GetSQlLiteMobileUser();
                if (stored == null)
                {
                    if (sqlLiteMobileUser == null || sqlLiteMobileUser.UserName != null)
                    {
                        sqlLiteMobileUser = new SQlLiteMobileUser { Language = sqlLiteMobileUser?.Language };
                    }
                }
                else if (sqlLiteMobileUser == null || sqlLiteMobileUser.UserName != stored.UserName)
                {
                    sqlLiteMobileUser = stored;
                }
                return sqlLiteMobileUser;
            }
            set { sqlLiteMobileUser = value; }
        }

        /// <summary>
        /// Lets the user pick a photo; returns it as base64 text, or null when nothing was picked.
        /// </summary>
        public static async Task<string> SelectImage()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return null;
            }
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 60
            });
            return ToBase64(file);
        }

        /// <summary>
        /// Takes a photo with the camera; returns it as base64 text, or null when no photo was
        /// taken.
        /// </summary>
        public static async Task<string> TakeImage()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return null;
            }
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Sample",
                Name = "test.jpg",
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 60
            });
            return ToBase64(file);
        }

        static string ToBase64(MediaFile file)
        {
            if (file == null)
            {
                return null;
            }
            using (var stream = file.GetStream())
            {
                return Convert.ToBase64String(ReadToEnd(stream));
            }
        }

        public static Stream ConvertByteToStream(byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// All bytes of a stream, read from its start when it can seek; its position is left as it
        /// was.
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            long position = 0;
            if (stream.CanSeek)
            {
                position = stream.Position;
                stream.Position = 0;
            }
            try
            {
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = position;
                }
            }
        }

        /// <summary>
        /// Asks for a permission when it is not granted yet, first showing message when the
        /// platform says the user should be told why; returns the resulting status.
        /// </summary>
        public static async Task<PermissionStatus> PermissionsCheck(Permission permission, string message)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                {
                    await Application.Current.MainPage.DisplayAlert("Task Manager", message, "OK");
                }
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                status = results[permission];
            }
            return status;
        }

        public static ImageSource ConvertToImageSource(string base64)
        {
            var bytes = Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public static bool ValidateEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
