// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView: the camera view that reads QR codes.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    /// <summary>
    /// Headless there is no camera: the host hands each camera frame to ProcessFrame, which
    /// decodes it with ZXing.Net's QR reader and raises OnScanResult while IsScanning and
    /// IsAnalyzing are both on.
    /// </summary>
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        /// <summary>
        /// Decodes one camera frame (one byte of luminance per pixel, row by row) and raises
        /// OnScanResult when a QR code is found. Frames are ignored while scanning or analysing is
        /// off.
        /// </summary>
        public void ProcessFrame(byte[] gray8, int width, int height)
        {
            if (gray8 == null || width <= 0 || height <= 0 || gray8.Length < width * height)
            {
                throw new ArgumentException("A frame needs one byte per pixel of its width and height.", nameof(gray8));
            }

            if (!IsScanning || !IsAnalyzing)
            {
                return;
            }

            var source = new RGBLuminanceSource(gray8, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            var bitmap = new BinaryBitmap(new HybridBinarizer(source));
            var hints = new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } };
            Result result = new QRCodeReader().decode(bitmap, hints);
            if (result != null)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }
}
