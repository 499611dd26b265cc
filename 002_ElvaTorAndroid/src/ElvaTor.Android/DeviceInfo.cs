/*
 * Android implementation of IDevice, registered with DependencyService, that returns the device's
 * ANDROID_ID from secure settings as its identifier.
 */
using ElvaTor.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(ElvaTor.Droid.DeviceInfo))]
namespace ElvaTor.Droid
{
    public class DeviceInfo : IDevice
    {
        public string GetIdentifier()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }
}
