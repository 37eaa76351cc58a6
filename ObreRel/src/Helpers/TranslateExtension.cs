/*
 * XAML markup extension {translator:Translate Key}: gives the AppResources text of Key in the
 * language AppResources.Culture is set to.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return GetValueFromKey(Text);
        }

        /// <summary>
        /// A key with no text in AppResources gives the key itself.
        /// </summary>
        public static string GetValueFromKey(string key)
        {
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }
    }
}
