/*
 * Chooses the fragment animations used when a TransitionNavigationPage pushes or pops pages. The
 * element's TransitionType is copied into a field when the renderer attaches and again whenever
 * that property changes. SetupPageTransition reads only that field each time a transaction is
 * prepared. Each case calls SetCustomAnimations with enter, exit, pop-enter and pop-exit animation
 * resources, and some cases pick different sets for push and pop.
 */
using Android.Content;
using AndroidX.Fragment.App;
using Android.Views;
using System.ComponentModel;
using ObreRel;

using ObreRel.Controls;
using ObreRel.Droid.Renderer;
using ObreRel.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(TransitionNavigationPage), typeof(TransitionNavigationPageRenderer))]
namespace ObreRel.Droid.Renderer
{

    /// <summary>
    /// Page transitions follow the TransitionType property, which is read when the page is attached
    /// and whenever that property changes.
    /// </summary>
    public class TransitionNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Cached copy of the element's TransitionType; it keeps the enum's default value until
        /// UpdateTransitionType first runs.
        /// </summary>
        private TransitionType _transitionType;

        public TransitionNavigationPageRenderer(Context context) 
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            // A transition type set before the renderer attaches is read here.
            if (e.NewElement != null)
            {
                UpdateTransitionType();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Other property changes leave the cached type as it is.
            if (e.PropertyName == TransitionNavigationPage.TransitionTypeProperty.PropertyName)
            {
                UpdateTransitionType();
            }
        }

        /// <summary>
        /// Called by the base renderer for each fragment transaction; isPush tells a push from a
        /// pop.
        /// </summary>
        protected override void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
            switch (_transitionType)
            {
                // Accordion, like Off, leaves the transaction without custom animations from this
                // method.
                case TransitionType.Accordion:

                    break;
                case TransitionType.Off:
                    // Do nothing if transition is turned off.
                    break;
                // The three zoom cases use one set for both push and pop, so isPush is not read.
                case TransitionType.ZoomInFromLeft:
                    transaction.SetCustomAnimations(Resource.Animation.anim_slide_in_right, Resource.Animation.anim_slide_out_left, Resource.Animation.anim_slide_out_left, Resource.Animation.anim_slide_in_right);
                    break;
                case TransitionType.ZoomInFromRight:
                    transaction.SetCustomAnimations(Resource.Animation.anim_slide_in_left, Resource.Animation.anim_slide_out_right, Resource.Animation.anim_slide_out_right, Resource.Animation.anim_slide_in_left);
                    break;
                case TransitionType.ZoomInFromTop:
                    transaction.SetCustomAnimations(Resource.Animation.anim_slide_in_bottom, Resource.Animation.anim_slide_out_up, Resource.Animation.anim_slide_out_up, Resource.Animation.anim_slide_in_bottom);
                    break;
                // Push and pop swap the left and right slides, so popping moves pages the opposite
                // way from pushing.
                case TransitionType.SlideTransition:
                    if (isPush)
                    {
                        transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
                    }
                    else
                    {
                        transaction.SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                    }

                    break;
                // Uses the same resources as SlideTransition with push and pop swapped: a push
                // here matches a pop there.
                case TransitionType.FallingDown:
                    if (isPush)
                    {
                        transaction.SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                    }
                    else
                    {
                        transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
                    }

                    break;
                // Fade uses the card flip resources; its push set is Flip's pop set, and the other
                // way round.
                case TransitionType.Fade:
                    if (isPush)
                    {
                        transaction.SetCustomAnimations(Resource.Animation.card_flip_right_in, Resource.Animation.card_flip_right_out, Resource.Animation.card_flip_left_in, Resource.Animation.card_flip_left_out);
                    }
                    else
                    {
                        transaction.SetCustomAnimations(Resource.Animation.card_flip_left_in, Resource.Animation.card_flip_left_out, Resource.Animation.card_flip_right_in, Resource.Animation.card_flip_right_out);
                    }
                    break;
                // Push starts with the left flip pair for entering and exiting, while pop starts
                // with the right pair.
                case TransitionType.Flip:
                    if (isPush)
                    {
                        transaction.SetCustomAnimations(Resource.Animation.card_flip_left_in, Resource.Animation.card_flip_left_out, Resource.Animation.card_flip_right_in, Resource.Animation.card_flip_right_out);
                    }
                    else
                    {
                        transaction.SetCustomAnimations(Resource.Animation.card_flip_right_in, Resource.Animation.card_flip_right_out, Resource.Animation.card_flip_left_in, Resource.Animation.card_flip_left_out);
                    }
                    break;
            }
        }

        private void UpdateTransitionType()
        {
            // The cast depends on this renderer being exported only for TransitionNavigationPage
            // above.
            var element = (TransitionNavigationPage)Element;
            _transitionType = element.TransitionType;
        }
    }

}
