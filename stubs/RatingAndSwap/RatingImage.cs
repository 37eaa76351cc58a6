/*
 * Stands in for the RatingAndSwap package by Laavor (RatingImage): a row of ItemsNumber star
 * images, the first Value of them showing ImageSelect and the rest ImageDeselect. Tapping a star
 * (or Select for the host) sets Value and raises OnSelect unless IsReadOnly. InitialValue sets
 * the value shown.
 */
using System;
using Xamarin.Forms;

namespace Laavor
{
    public class RatingImage : ContentView
    {
        public static readonly BindableProperty ItemsNumberProperty =
            BindableProperty.Create(nameof(ItemsNumber), typeof(int), typeof(RatingImage), 5, propertyChanged: Redraw);
        public static readonly BindableProperty ImageSelectProperty =
            BindableProperty.Create(nameof(ImageSelect), typeof(string), typeof(RatingImage), null, propertyChanged: Redraw);
        public static readonly BindableProperty ImageDeselectProperty =
            BindableProperty.Create(nameof(ImageDeselect), typeof(string), typeof(RatingImage), null, propertyChanged: Redraw);
        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(int), typeof(RatingImage), 30, propertyChanged: Redraw);
        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(int), typeof(RatingImage), 30, propertyChanged: Redraw);
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(RatingImage), false);
        public static readonly BindableProperty InitialValueProperty =
            BindableProperty.Create(nameof(InitialValue), typeof(float), typeof(RatingImage), 0f,
                propertyChanged: (b, o, n) => ((RatingImage)b).Value = (float)n);
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(float), typeof(RatingImage), 0f, propertyChanged: Redraw);

        public event EventHandler OnSelect;

        readonly StackLayout stars = new StackLayout { Orientation = StackOrientation.Horizontal };

        public RatingImage()
        {
            Content = stars;
            Draw();
        }

        public int ItemsNumber
        {
            get => (int)GetValue(ItemsNumberProperty);
            set => SetValue(ItemsNumberProperty, value);
        }

        public string ImageSelect
        {
            get => (string)GetValue(ImageSelectProperty);
            set => SetValue(ImageSelectProperty, value);
        }

        public string ImageDeselect
        {
            get => (string)GetValue(ImageDeselectProperty);
            set => SetValue(ImageDeselectProperty, value);
        }

        public int ImageWidth
        {
            get => (int)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public int ImageHeight
        {
            get => (int)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public float InitialValue
        {
            get => (float)GetValue(InitialValueProperty);
            set => SetValue(InitialValueProperty, value);
        }

        public float Value
        {
            get => (float)GetValue(ValueProperty);
            private set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Host hook: the user taps star number n (1-based).
        /// </summary>
        public void Select(int n)
        {
            if (IsReadOnly)
                return;
            Value = n;
            OnSelect?.Invoke(this, EventArgs.Empty);
        }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((RatingImage)bindable).Draw();
        }

        void Draw()
        {
            if (stars.Children.Count != ItemsNumber)
            {
                stars.Children.Clear();
                for (int i = 1; i <= ItemsNumber; i++)
                {
                    int n = i;
                    var star = new Image();
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => Select(n);
                    star.GestureRecognizers.Add(tap);
                    stars.Children.Add(star);
                }
            }
            for (int i = 0; i < stars.Children.Count; i++)
            {
                var star = (Image)stars.Children[i];
                star.Source = i < Value ? ImageSelect : ImageDeselect;
                star.WidthRequest = ImageWidth;
                star.HeightRequest = ImageHeight;
            }
        }
    }
}
