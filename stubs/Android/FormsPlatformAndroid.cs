// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity.LoadApplication, which starts the app and shows its MainPage.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only sets a flag here; the Xamarin.Forms Init also sets up the platform for the
        /// activity.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("You MUST call Xamarin.Forms.Init(); prior to using it.");
            }
            Application.Current = application ?? throw new ArgumentNullException(nameof(application));
            application.SendStart();
        }
    }
}
