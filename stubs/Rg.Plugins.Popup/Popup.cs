/*
 * Stands in for the Rg.Plugins.Popup package: PopupPage (a page shown over the current one), its
 * ScaleAnimation, PushPopupAsync and PopupNavigation.PopAsync. The desktop shows a popup as a modal
 * page on the navigation that opened it and keeps the open popups on a stack; animations are held
 * but not played.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(ScaleAnimation), typeof(PopupPage), null);

        public ScaleAnimation Animation
        {
            get => (ScaleAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Stack<KeyValuePair<PopupPage, INavigation>> popups = new Stack<KeyValuePair<PopupPage, INavigation>>();

        internal static Task PushAsync(INavigation navigation, PopupPage page, bool animate)
        {
            lock (popups)
                popups.Push(new KeyValuePair<PopupPage, INavigation>(page, navigation));
            return navigation.PushModalAsync(page, animate);
        }

        /// <summary>
        /// Closes the top popup; nothing happens when none is open.
        /// </summary>
        public static Task PopAsync(bool animate = true)
        {
            KeyValuePair<PopupPage, INavigation> top;
            lock (popups)
            {
                if (popups.Count == 0)
                    return Task.CompletedTask;
                top = popups.Pop();
            }
            var modals = top.Value.ModalStack;
            if (modals.Count > 0 && modals[modals.Count - 1] == top.Key)
                return top.Value.PopModalAsync(animate);
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return Services.PopupNavigation.PushAsync(navigation, page, animate);
        }
    }
}
