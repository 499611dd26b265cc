/*
 * Launches the app and checks that the login page shows entries for email or phone and password,
 * plus a Login button.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ElvaTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainActivityShowsTheLoginPage()
        {
            var driver = AppFixture.Launch();

            var page = driver.WaitPage("Login");
            // Entries are found by placeholder and buttons by text, both read on the Host side.
            var placeholders = Host.Run(() => Host.Descendants(page).OfType<Entry>().Select(e => e.Placeholder).ToList());
            var buttons = Host.Run(() => Host.Descendants(page).OfType<Button>().Select(b => b.Text).ToList());
            Assert.Contains("Email or Phone", placeholders);
            Assert.Contains("Password", placeholders);
            Assert.Contains("Login", buttons);
        }
    }
}
