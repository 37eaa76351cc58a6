/*
 * A label whose links can be tapped; on Android the label renderer turns its links into links.
 */
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class HyperlinkLabel : Label
    {
    }
}
