/*
 * Stands in for the Plugin.Multilingual package (CrossMultilingual). Keeps the app's chosen
 * culture, starting from the machine's UI culture; the app copies it to AppResources itself.
 */
using System.Globalization;

namespace Plugin.Multilingual
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
        CultureInfo GetCultureInfo(string name);
    }

    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new MultilingualImplementation();
    }

    class MultilingualImplementation : IMultilingual
    {
        public CultureInfo CurrentCultureInfo { get; set; } = CultureInfo.CurrentUICulture;

        public CultureInfo GetCultureInfo(string name)
        {
            return new CultureInfo(name);
        }
    }
}
