/*
 * Android launcher activity: it initializes Xamarin.Forms, records the screen size in
 * density-independent units and then starts the shared App.
 */
using Android.App;
using Android.OS;

namespace ElvaTor.Droid
{
    [Activity(Label = "ElvaTor", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Pixels divided by density give dp; for example, 1080 / 2.75 ≈ 392.7.
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;
            LoadApplication(new App());
        }
    }
}
