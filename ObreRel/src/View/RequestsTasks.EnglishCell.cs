/*
 * Builds in code the list cell that shows one request: a rounded, translucent card with the
 * request's title, assigned date, sender and recipient, over a row of Approve, Reject and Forward
 * actions. Every text field binds by property name to the cell's BindingContext, which is the list
 * item. Each tappable icon and label gets its own recognizer from CreateTap. The recognizer's
 * command comes from the "ToAndByUserTasksVM" resource, which FindResource looks up on the page
 * first and then on the application. Its parameter is the item itself, so the command receives the
 * request that was tapped.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using AsNum.XFControls;
using SQLite;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    public partial class RequestsTasks : ContentPage
    {
        /// <summary>
        /// Each call creates new views and new recognizers, so cells never share view instances.
        /// The view model is looked up once per call, and that one object serves as the source of
        /// all six command bindings.
        /// </summary>
        private ViewCell CreateRequestCell()
        {
            // This is resolved before any views are built so that every CreateTap call below
            // receives the same object.
            object viewModel = FindResource("ToAndByUserTasksVM");

            var titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            // The path "title" is lowercase and must match the item's property name exactly,
            // because binding paths are case-sensitive.
            titleLabel.SetBinding(Label.TextProperty, "title");

            var titleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 0, 0, 0)
            };
            titleLayout.Children.Add(titleLabel);

            var hourglassLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "⌛",
                TextColor = Color.Black
            };

            var dateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(-5, 3, 0, 0),
                TextColor = Color.Black
            };
            // The "d" specifier uses the current culture's short date pattern. The leading space,
            // together with the label's -5 left margin, sets the gap between the hourglass and the
            // date.
            dateLabel.SetBinding(Label.TextProperty, "Assigneddate", stringFormat: " {0:d}");

            var dateLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 10, 0),
                Orientation = StackOrientation.Horizontal
            };
            dateLayout.Children.Add(hourglassLabel);
            dateLayout.Children.Add(dateLabel);

            var sentByLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            };
            // The translated "SentBy" text is used as a String.Format pattern, so it needs a {0}
            // placeholder where the owner name is inserted. The same applies to "SentTo" below.
            sentByLabel.SetBinding(Label.TextProperty, "OwnerName", stringFormat: Translate("SentBy"));

            var sentToLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            };
            sentToLabel.SetBinding(Label.TextProperty, "UserName", stringFormat: Translate("SentTo"));

            var usersLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical
            };
            usersLayout.Children.Add(sentByLabel);
            usersLayout.Children.Add(sentToLabel);

            var headerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            headerLayout.Children.Add(titleLayout);
            headerLayout.Children.Add(dateLayout);
            headerLayout.Children.Add(usersLayout);

            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Silver
            };

            var approveIcon = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Orange,
                Text = "👍"
            };
            // The icon and its label each get their own recognizer bound to the same command path,
            // so tapping either one runs the same action.
            approveIcon.GestureRecognizers.Add(CreateTap(viewModel, "Approved"));

            var approveLabel = new Label
            {
                Margin = new Thickness(-5, 0, 0, 0),
                Text = "Approve",
                VerticalOptions = LayoutOptions.Center
            };
            approveLabel.GestureRecognizers.Add(CreateTap(viewModel, "Approved"));

            var approveLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            approveLayout.Children.Add(approveIcon);
            approveLayout.Children.Add(approveLabel);

            var rejectIcon = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, -5),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Orange,
                Text = "👎"
            };
            // Reject is bound to the "UnApprovedMsg" command path, so both reject views run
            // whatever that member of the view model does.
            rejectIcon.GestureRecognizers.Add(CreateTap(viewModel, "UnApprovedMsg"));

            var rejectLabel = new Label
            {
                Text = "Reject",
                Margin = new Thickness(-5, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            rejectLabel.GestureRecognizers.Add(CreateTap(viewModel, "UnApprovedMsg"));

            var rejectLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            rejectLayout.Children.Add(rejectIcon);
            rejectLayout.Children.Add(rejectLabel);

            var forwardImage = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 35,
                HeightRequest = 35,
                Source = ImageSource.FromFile("forward.png")
            };
            // The command path must match the view model member's spelling exactly,
            // "ShowMemeberListApprove". Otherwise the binding resolves to nothing and the tap does
            // nothing.
            forwardImage.GestureRecognizers.Add(CreateTap(viewModel, "ShowMemeberListApprove"));

            var forwardLabel = new Label
            {
                Text = "Forward",
                Margin = new Thickness(-5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            forwardLabel.GestureRecognizers.Add(CreateTap(viewModel, "ShowMemeberListApprove"));

            var forwardLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            forwardLayout.Children.Add(forwardImage);
            forwardLayout.Children.Add(forwardLabel);

            // The button is tagged with StyleId "popup" and stays invisible here. Its Clicked
            // event is handled by Button_Clicked, defined elsewhere in this class.
            var popup = new Button
            {
                StyleId = "popup",
                IsVisible = false
            };
            popup.Clicked += Button_Clicked;

            // The three action groups use Start, Center and End with expansion, so they spread
            // across the row as left, middle and right.
            var actionsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            actionsLayout.Children.Add(approveLayout);
            actionsLayout.Children.Add(rejectLayout);
            actionsLayout.Children.Add(forwardLayout);
            actionsLayout.Children.Add(popup);

            var contentLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(separator);
            contentLayout.Children.Add(actionsLayout);

            // The hex color is in ARGB order: alpha 0x70 (112 of 255, about 44% opaque) applied to
            // silver C0C0C0. IsClippedToBorder keeps the content inside the rounded corners set
            // below.
            var border = new Border
            {
                IsClippedToBorder = true,
                BackgroundColor = Color.FromHex("#70C0C0C0"),
                Padding = new Thickness(1),
                Margin = new Thickness(5),
                StrokeThickness = new Thickness(0),
                Content = contentLayout
            };
            // The corner radius is produced by converting the string "15" with
            // CornerRadiusConverter, the same conversion XAML applies, which gives a uniform
            // radius of 15 on every corner.
            border.SetValue(Border.CornerRadiusProperty, new CornerRadiusConverter().ConvertFromInvariantString("15"));

            return new ViewCell { View = border };
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page entry with the same
        /// key takes precedence. If neither dictionary has the key, or a dictionary is null, the
        /// method returns null.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// ProvideValue is called without a service provider, and the result is cast to string. A
        /// non-string result would make the cast throw.
        /// </summary>
        private static string Translate(string text)
        {
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }

        /// <summary>
        /// The "." path binds CommandParameter to the whole BindingContext, which is the request
        /// item. The Command binding sets an explicit Source, so its path is read from the view
        /// model rather than from the item.
        /// </summary>
        private static TapGestureRecognizer CreateTap(object viewModel, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: viewModel));
            return tap;
        }
    }
}
