/*
 * Chooses a list row template by language: Arabic while the current culture is Arabic, English
 * otherwise.
 */
using Plugin.Multilingual;
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class LangDataSelector : DataTemplateSelector
    {
        public DataTemplate English { set; get; }
        public DataTemplate Arabic { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (CrossMultilingual.Current.CurrentCultureInfo.TwoLetterISOLanguageName.Equals("ar"))
            {
                return Arabic;
            }
            return English;
        }
    }
}
