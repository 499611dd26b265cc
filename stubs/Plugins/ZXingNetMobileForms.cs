// Stand-in for ZXing.Net.Mobile.Forms: the scanner page (the host hands it what the camera read) and the barcode view encoding its value with ZXing.Net.
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            Options = options ?? new MobileBarcodeScanningOptions();
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        public void RaiseScanResult(Result result)
        {
            if (IsScanning)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }

    public class ZXingBarcodeImageView : Image
    {
        public BarcodeFormat BarcodeFormat { get; set; } = BarcodeFormat.QR_CODE;

        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions();

        public BitMatrix Matrix { get; private set; }

        public string BarcodeValue
        {
            get => Get<string>();
            set
            {
                Set(value);
                // Only the bit matrix is computed here; ZXing.Net.Mobile's view renders the
                // encoded barcode as the image it shows.
                Matrix = string.IsNullOrEmpty(value) ? null : new BarcodeWriterGeneric { Format = BarcodeFormat, Options = BarcodeOptions }.Encode(value);
            }
        }
    }
}
