/*
 * Stands in for the ZXing.Net.Mobile and ZXing.Net.Mobile.Forms packages (the camera QR scanner
 * page and its overlay). The desktop has no camera: while the scanner page is shown and scanning,
 * the next file the host gives through Stubs.HostFiles is read as the scanned code's text and
 * reported through OnScanResult, as a ZXing.Result of the served ZXing.Net.
 */
using System;
using System.IO;
using Stubs;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);
        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var top = new Label { HorizontalTextAlignment = TextAlignment.Center };
            top.SetBinding(Label.TextProperty, nameof(TopText));
            var bottom = new Label { HorizontalTextAlignment = TextAlignment.Center };
            bottom.SetBinding(Label.TextProperty, nameof(BottomText));
            Children.Add(top, 0, 0);
            Children.Add(bottom, 0, 2);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Content = customOverlay;
        }

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            // Looks for a code as a camera would look at frames, until scanning stops.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (!IsScanning)
                    return false;
                if (OnScanResult != null && HostFiles.TryTake(out var path))
                    OnScanResult?.Invoke(new Result(File.ReadAllText(path).Trim(), null, null, BarcodeFormat.QR_CODE));
                return IsScanning;
            });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
