/*
 * A navigation page whose page changes are animated as TransitionType says; the Android
 * TransitionNavigationPageRenderer reads the property when it changes.
 */
using Xamarin.Forms;
using ObreRel.Model;

namespace ObreRel.Controls
{
    public class TransitionNavigationPage : NavigationPage
    {
        public static readonly BindableProperty TransitionTypeProperty =
            BindableProperty.Create(nameof(TransitionType), typeof(TransitionType), typeof(TransitionNavigationPage), default(TransitionType));

        public TransitionType TransitionType
        {
            get { return (TransitionType)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }
    }
}
