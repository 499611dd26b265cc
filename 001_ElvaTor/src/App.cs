/*
 * Picks the start page from stored settings and lets any page replace the whole root with the
 * menu.
 */
using ElvaTor.Common;
using ElvaTor.Views.Account;
using Xamarin.Forms;

namespace ElvaTor
{
    public class App : Application
    {
        public static double ScreenWidth;
        public static double ScreenHeight;

        public App()
        {
            // Both PIN and Token must be non-blank to skip login; missing keys read back as empty
            // strings, so ToString never meets null here.
            if (!string.IsNullOrWhiteSpace(Helper.GetSetting("PIN").ToString()) && !string.IsNullOrWhiteSpace(Helper.GetSetting("Token").ToString()))
                MainPage = new VerifyPin(true);
            else
                MainPage = new NavigationPage(new Login());
        }

        public static void NavigateToHome(Page page = null)
        {
            Current.MainPage = new Views.Menu.Menu(page);
        }
    }
}
