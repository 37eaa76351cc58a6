/*
 * Builds the row template for the request task list, where each row shows a title, an assigned
 * date, the sender and the recipient, followed by approve, reject and forward actions. The text
 * labels bind to properties of the row's item. Each action instead gets its command from a shared
 * view model found in resources, and CreateItemTap passes the row's item as the command parameter.
 * A hidden button in every row is also wired to the page's Button_Clicked handler.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq.Expressions;
using ObreRel.Services;
using ObreRel.ViewModel;
using ZXing;
using ZXing.Mobile;
using ZXing.QrCode;
using ZXing.Common;

namespace ObreRel.View
{
	public partial class RequestsTasks : ContentPage
	{
        // request row: title, date, sender and recipient, then approve / reject / forward actions
        private DataTemplate CreateRequestItemTemplate()
        {
            // The lambda runs once for every cell the list creates, so each row gets its own view
            // tree, and every binding inside resolves against that row's BindingContext.
            return new DataTemplate(() =>
            {
                // The view model is looked up on each cell creation, first in the page's Resources
                // and then in the application's. The application indexer throws if the key is in
                // neither dictionary.
                object tasksViewModel;
                if (Resources == null || !Resources.TryGetValue("ToAndByUserTasksVM", out tasksViewModel))
                    tasksViewModel = Application.Current.Resources["ToAndByUserTasksVM"];

                // NoWrap keeps a long title on one line, and EndAndExpand pushes it to the
                // trailing edge.
                var titleLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.Black
                };
                // Binds by property name with no compile-time check, so the item must expose a
                // property spelled exactly "title".
                titleLabel.SetBinding(Label.TextProperty, "title");
                var titleLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, 0, 5, 0),
                    Children = { titleLabel }
                };

                var dateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = new Thickness(-5, 3, 0, 0),
                    TextColor = Color.Black
                };
                // The date text is shown exactly as the item's Assigneddate formats to string,
                // because no StringFormat is set.
                dateLabel.SetBinding(Label.TextProperty, "Assigneddate");
                var hourglassLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Text = "⌛",
                    TextColor = Color.Black
                };
                var dateLayout = new StackLayout
                {
                    Padding = new Thickness(0, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    Children = { dateLabel, hourglassLabel }
                };

                // Resolves the "SentBy" translation once per cell and uses it as the binding
                // format. For the owner name to appear, the translated text needs a {0}
                // placeholder.
                var sentByFormat = (string)new ObreRel.Helpers.TranslateExtension { Text = "SentBy" }.ProvideValue(null);
                var ownerLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.Black
                };
                // With a format such as "Sent by {0}" and OwnerName "A", the label shows "Sent by
                // A".
                ownerLabel.SetBinding(Label.TextProperty, new Binding("OwnerName", stringFormat: sentByFormat));

                // Works the same way as the sender line, but uses the "SentTo" translation and the
                // recipient name.
                var sentToFormat = (string)new ObreRel.Helpers.TranslateExtension { Text = "SentTo" }.ProvideValue(null);
                var userLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.Black
                };
                userLabel.SetBinding(Label.TextProperty, new Binding("UserName", stringFormat: sentToFormat));

                var usersLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Orientation = StackOrientation.Vertical,
                    Children = { ownerLabel, userLabel }
                };

                var headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { titleLayout, dateLayout, usersLayout }
                };

                // A one-unit silver line between the header block and the action row.
                var separator = new BoxView
                {
                    HeightRequest = 1,
                    Opacity = 4,
                    BackgroundColor = Color.Silver
                };

                // The icon is an emoji drawn as label text, so FontSize sets its size.
                var approveIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.Orange,
                    Text = "👍"
                };
                // The icon and its caption each get their own recognizer bound to the same
                // "Approved" command, so a tap on either one does the same thing.
                approveIcon.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "Approved"));
                var approveLabel = new Label
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    Text = "Approve",
                    VerticalOptions = LayoutOptions.Center
                };
                approveLabel.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "Approved"));
                var approveLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { approveIcon, approveLabel }
                };

                var rejectIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, -5),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.Orange,
                    Text = "👎"
                };
                // Reject binds the view model's "UnApprovedMsg" member, and the item is passed the
                // same way as for approve.
                rejectIcon.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "UnApprovedMsg"));
                var rejectLabel = new Label
                {
                    Text = "Reject",
                    Margin = new Thickness(-5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                rejectLabel.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "UnApprovedMsg"));
                var rejectLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { rejectIcon, rejectLabel }
                };

                // The forward action uses an image file instead of an emoji, so its size comes
                // from WidthRequest and HeightRequest.
                var forwardImage = new Image
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Source = "forward.png"
                };
                // "ShowMemeberListApprove" is a binding path on the view model. It must match that
                // member's exact spelling, or the tap silently does nothing.
                forwardImage.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "ShowMemeberListApprove"));
                var forwardLabel = new Label
                {
                    Text = "Forward",
                    Margin = new Thickness(-5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                forwardLabel.GestureRecognizers.Add(CreateItemTap(tasksViewModel, "ShowMemeberListApprove"));
                var forwardLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { forwardImage, forwardLabel }
                };

                // The button is invisible, so the user can't tap it. It still belongs to the row's
                // view tree and carries the StyleId "popup".
                var popupButton = new Button
                {
                    StyleId = "popup",
                    IsVisible = false
                };
                // Wires the hidden per-row button to the page's popup menu handler.
                popupButton.Clicked += Button_Clicked;

                // The three action groups share the row width: approve sits at the start, reject
                // in the centre and forward at the end.
                var actionsLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { approveLayout, rejectLayout, forwardLayout, popupButton }
                };

                var content = new StackLayout
                {
                    Spacing = 1,
                    Orientation = StackOrientation.Vertical,
                    Children = { headerLayout, separator, actionsLayout }
                };

                // FromRgba with integers reads each channel on a 0–255 scale, so an alpha of 112
                // gives a translucent silver, about 44 percent opaque.
                var border = new AsNum.XFControls.Border
                {
                    BackgroundColor = Color.FromRgba(192, 192, 192, 112),
                    Padding = new Thickness(1),
                    Margin = new Thickness(5)
                };
                // The corner radius is parsed from the string "15" by the control's own converter,
                // which produces the value type the property expects.
                border.SetValue(AsNum.XFControls.Border.CornerRadiusProperty, new AsNum.XFControls.CornerRadiusConverter().ConvertFromInvariantString("15"));
                // Clipping to the border keeps the content inside the rounded corners.
                border.SetValue(AsNum.XFControls.Border.IsClippedToBorderProperty, true);
                border.SetValue(AsNum.XFControls.Border.StrokeThicknessProperty, new Thickness(0));
                border.Content = content;

                // Wrapping the border in a ViewCell is what lets a ListView use this template.
                return new ViewCell { View = border };
            });
        }

        /// <summary>
        /// Returns a new recognizer on every call, so each tappable view gets its own instance.
        /// Both of its properties are set up as bindings.
        /// </summary>
        private static TapGestureRecognizer CreateItemTap(object source, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // The path "." binds the whole BindingContext, and the recognizer takes that context
            // from the view it is attached to. The command therefore receives the row's item
            // itself.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // An explicit source makes the command path resolve on the view model rather than on
            // the row item, while the parameter still comes from the item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: source));
            return tap;
        }
    }
}
