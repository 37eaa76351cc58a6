/*
 * An Editor subclass with no added behaviour, used as its own type.
 */
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class CustomEditorText : Editor
    {
        public CustomEditorText()
        {
        }
    }
}
