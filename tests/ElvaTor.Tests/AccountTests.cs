/*
 * Drives the phone app end to end through Driver against the in-process server's Store, covering
 * sign-up, login, two-step login, password reset, the PIN check at start and log-out. The static
 * helpers seed a user straight into Store.Current, read the OTP the server recorded and replay the
 * login and PIN screens; ProfileTests reuses them through using static. Each test starts with
 * AppFixture.Launch, which gives the app a fresh settings file and empties the host's dialog log.
 * The tests then assert both on what the screens show and on Store.Current and the saved settings.
 * This file changes Store.Current only under lock (Store.Current).
 */
using System.Text.Json;
using ElvaTor.Common;
using ElvaTor.Phone;
using ElvaTor.Server;
using Xamarin.Forms;
using Xunit;

namespace ElvaTor.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Builds the user as JSON and deserializes it with Store.SeedOptions. verified sets the
        /// Verified flag of both contacts, kyc adds bank and identity details already Accepted, and
        /// twoStep becomes the 2STEPVERIFY setting. The "N" Guid is 32 hex digits: its first 6 go
        /// into the name and its first 12 form the email, so each call gets its own email. The
        /// phone is 9 followed by a random nine-digit number, ten digits in all. The password is
        /// always Pass@1234, the default that LogIn types.
        /// </summary>
        public static User NewUser(bool verified = true, bool kyc = true, string twoStep = "0")
        {
            var id = Guid.NewGuid().ToString("N");
            // bool.ToString gives "True" or "False"; lowercasing turns it into the JSON literal
            // true or false.
            var state = verified.ToString().ToLowerInvariant();
            var json = "{\"Id\":\"" + id + "\",\"Name\":\"Test " + id.Substring(0, 6) + "\",\"Country\":\"India\",\"Contacts\":["
                + "{\"ContactType\":\"Email\",\"Contact\":\"" + id.Substring(0, 12) + "@example.com\",\"Verified\":" + state + "},"
                + "{\"ContactType\":\"Phone\",\"DiallingCode\":\"+91\",\"Contact\":\"9" + Random.Shared.Next(100000000, 999999999) + "\",\"Verified\":" + state + "}],"
                + "\"Settings\":{\"CURRENCY\":\"USD\",\"2STEPVERIFY\":\"" + twoStep + "\"}"
                + (kyc ? ",\"BankDetails\":{\"OwnerName\":\"T\",\"BankName\":\"B\",\"AccountNumber\":\"1234567890\",\"IFSCCode\":\"I\",\"Status\":\"Accepted\"},\"Identity\":{\"Name\":\"T\",\"IdCardNumber\":\"X1\",\"Status\":\"Accepted\"}" : "") + "}";
            var user = JsonSerializer.Deserialize<User>(json, Store.SeedOptions);
            user.SetPassword("Pass@1234");
            lock (Store.Current)
            {
                Store.Current.Users.Add(user);
            }
            return user;
        }

        /// <summary>
        /// Relies on the email contact being first in Contacts, the order NewUser writes.
        /// </summary>
        public static string Email(User user) => user.Contacts[0].Contact;

        public static string Otp(Driver driver, string contact)
        {
            // Takes the last OTP recorded for the contact, so after a resend it returns the newest
            // code.
            return driver.WaitFor(() => { lock (Store.Current) return Store.Current.Otps.LastOrDefault(o => o.Contact == contact).Code; }, "an OTP sent to " + contact);
        }

        /// <summary>
        /// Taps each digit's key by its label; the default 1234 is the PIN that LogIn saves.
        /// </summary>
        public static void EnterPin(Driver driver, string pin = "1234")
        {
            foreach (var digit in pin)
            {
                driver.Tap(digit.ToString());
            }
        }

        /// <summary>
        /// Launches a new app unless a driver is passed, which lets a test log in again in the same
        /// app after logging out. The PIN is entered twice, once before Next and once before Save.
        /// It returns without waiting for a landing page, because the page depends on the user's
        /// state (see LoginSavesTheSessionAndLands).
        /// </summary>
        public static Driver LogIn(User user, string password = "Pass@1234", Driver driver = null)
        {
            driver = driver ?? AppFixture.Launch();
            driver.WaitPage("Login");
            driver.Type("Email or Phone", Email(user));
            driver.Type("Password", password);
            driver.Tap("Login");
            driver.WaitPage("Create PIN");
            EnterPin(driver);
            driver.Tap("Next");
            EnterPin(driver);
            driver.Tap("Save");
            return driver;
        }

        public static Page WaitHome(Driver driver) => driver.WaitPage(p => p is ElvaTor.Views.Home.Dashboard, "home");

        static void FillSignUp(Driver driver, string email, string phone)
        {
            driver.Type("Full Name", "Ann Lee");
            driver.Pick("Dial Code", "+91");
            driver.Type("Phone", phone);
            driver.Type("Email", email);
            driver.Type("Password", "Pass@1234");
            driver.Type("Confirm Password", "Pass@1234");
            driver.Pick("Country", "India");
        }

        /// <summary>
        /// Answering Ok closes the dialog, so the next step is not blocked behind it.
        /// </summary>
        public static void Expect(Driver driver, string message)
        {
            driver.WaitDialog(message);
            driver.Answer("Ok");
        }

        /// <summary>
        /// Counts the log before the action, so only dialogs shown after it can match, including
        /// toasts and loading dialogs, which are logged but never open. The dialog is returned
        /// unanswered, and a match may be on its title or its message.
        /// </summary>
        public static Dialog Expect(Driver driver, string text, Action action)
        {
            var seen = Host.Log.Count;
            action();
            return driver.WaitFor(() => Host.Log.Skip(seen).FirstOrDefault(d => d.Message == text || d.Title == text), "\"" + text + "\"");
        }

        [Fact]
        public void SignUpCreatesTheAccountAndFillsLogin()
        {
            // The referrer's id is registered under a reference code, which the scanned sign-up
            // link then carries in its ref parameter.
            var referrer = NewUser();
            var reference = "R" + referrer.Id.Substring(0, 8);
            lock (Store.Current)
            {
                Store.Current.ReferralOwners[reference] = referrer.Id;
            }
            var driver = AppFixture.Launch();
            driver.Tap("Sign up");
            driver.WaitPage("Register");
            // Using the reference in the email makes it unique, and a phone starting with 8 cannot
            // match a NewUser phone, which starts with 9.
            FillSignUp(driver, "ann" + reference + "@example.com", "8" + Random.Shared.Next(100000000, 999999999));
            driver.Tap("qr");
            driver.Scan("https://exchange.example/Account/SignUp?ref=" + reference);
            // Waits until the scanned reference shows on the form before submitting.
            driver.WaitText(reference);
            driver.Tap("Submit");
            Expect(driver, "Account has been created successfully");

            driver.WaitPage("Login");
            driver.WaitText("ann" + reference + "@example.com");
            var user = Store.Current.UserByContact("ann" + reference + "@example.com");
            // The tuple checks name, country, referrer and the phone's dialling code in one
            // assertion; Contacts[1] is the phone.
            Assert.Equal(("Ann Lee", "India", reference, "+91"), (user.Name, user.Country, user.ReferredBy, user.Contacts[1].DiallingCode));
            Assert.True(user.CheckPassword("Pass@1234"));
        }

        [Fact]
        public void SignUpShowsEachError()
        {
            var taken = NewUser();
            var driver = AppFixture.Launch();
            driver.Tap("Sign up");
            driver.WaitPage("Register");
            driver.Tap("Submit");
            Expect(driver, "Please enter all details");
            FillSignUp(driver, "new" + taken.Id.Substring(0, 8) + "@example.com", "12ab5678");
            driver.Tap("Submit");
            Expect(driver, "Please enter a valid Mobile Number");
            driver.Type("Phone", "8" + Random.Shared.Next(100000000, 999999999));
            driver.Type("Email", "ann@example");
            driver.Tap("Submit");
            Expect(driver, "Please enter a valid Email ID");
            driver.Type("Email", Email(taken));
            driver.Type("Confirm Password", "Other@1234");
            driver.Tap("Submit");
            Expect(driver, "Confirm password do not match");
            driver.Type("Confirm Password", "Pass@1234");
            driver.Tap("Submit");
            Expect(driver, "Account with same phone or email address already exists");
            driver.Type("Email", "new" + taken.Id.Substring(0, 8) + "@example.com");
            driver.Type("Enter Referral Id (Optional)", "NOSUCHID");
            driver.Tap("Submit");
            Expect(driver, "Rererral ID is incorrect");
            // None of the failed submits may have created the account.
            Assert.Null(Store.Current.UserByContact("new" + taken.Id.Substring(0, 8) + "@example.com"));
        }

        /// <summary>
        /// Each case gives the class name of the page the user lands on: an unverified user is sent
        /// to Contacts with a prompt, and a user without KYC is sent to BankDetails.
        /// </summary>
        [Theory]
        [InlineData(true, true, "Dashboard")]
        [InlineData(true, false, "BankDetails")]
        [InlineData(false, true, "Contacts")]
        public void LoginSavesTheSessionAndLands(bool verified, bool kyc, string landing)
        {
            var user = NewUser(verified, kyc);
            var driver = LogIn(user);

            driver.WaitPage(p => p.GetType().Name == landing, landing);
            if (!verified)
            {
                Expect(driver, "Kindly verify your contacts");
            }
            // The session lives in the app's settings: UserId, Name, a Token the server resolves
            // to the same user, and a non-empty PIN.
            Assert.Equal((user.Id, user.Name), (Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Name").ToString()));
            Assert.Equal(user, Store.Current.UserByToken(Helper.GetSetting("Token").ToString()));
            Assert.NotEqual("", Helper.GetSetting("PIN").ToString());
            // Exactly one login is recorded, and it carries the address it came from.
            Assert.Single(user.Logins, l => !string.IsNullOrEmpty(l.LoggedFrom));
        }

        [Fact]
        public void LoginShowsErrors()
        {
            var user = NewUser();
            var driver = AppFixture.Launch();
            driver.WaitPage("Login");
            driver.Tap("Login");
            Expect(driver, "Please enter a valid Email ID / Mobile Number and Password");
            // Logs in by phone rather than email, with a wrong password.
            driver.Type("Email or Phone", user.Contacts[1].Contact);
            driver.Type("Password", "Wrong@1234");
            driver.Tap("Login");
            Expect(driver, "Unable to login, please try again");
            // A failed login must not be recorded.
            Assert.Empty(user.Logins);
        }

        [Fact]
        public void LoginStaysWhenTheAccountCannotBeRead()
        {
            var user = NewUser();
            var driver = AppFixture.Launch();
            driver.Type("Email or Phone", Email(user));
            driver.Type("Password", "Pass@1234");
            driver.Tap("Login");
            driver.WaitPage("Create PIN");
            EnterPin(driver);
            driver.Tap("Next");
            EnterPin(driver);
            // The user's tokens are removed after login and before Save, so the account read that
            // Save starts fails; ToList copies the matches so the dictionary can change while they
            // are looped over.
            lock (Store.Current)
            {
                foreach (var token in Store.Current.Tokens.Where(t => t.Value.UserId == user.Id).ToList())
                {
                    Store.Current.Tokens.Remove(token.Key);
                }
            }
            driver.Tap("Save");
            // The failure is shown as a connection error and the title stays Login.
            Expect(driver, "Check your internet connection");
            Assert.Equal("Login", driver.Title);
        }

        [Fact]
        public void TwoStepLoginAsksForAnOtp()
        {
            var user = NewUser(twoStep: "1");
            var driver = AppFixture.Launch();
            driver.Type("Email or Phone", Email(user));
            driver.Type("Password", "Pass@1234");
            driver.Tap("Login");
            driver.WaitPage("Verification");
            driver.Tap(Email(user));
            driver.WaitPage("OTP Verification");
            var otp = Otp(driver, Email(user));
            // Picks a code sure to differ from the real one: 222222 if the real code is 111111,
            // otherwise 111111.
            driver.Type("Enter otp", otp == "111111" ? "222222" : "111111");
            driver.Tap("Verify");
            driver.WaitDialog("Unable to verify contact, please try again");
            driver.Answer("ok");
            driver.Type("Enter otp", otp);
            driver.Tap("Verify");
            driver.WaitPage("Create PIN");
            EnterPin(driver);
            driver.Tap("Next");
            EnterPin(driver);
            driver.Tap("Save");

            WaitHome(driver);
            Assert.Equal(user.Id, Helper.GetSetting("UserId").ToString());
        }

        [Fact]
        public void ResetPasswordSetsTheNewPassword()
        {
            var user = NewUser();
            var phone = user.Contacts[1].Contact;
            var driver = AppFixture.Launch();
            driver.Tap("Reset Password?");
            driver.WaitPage("Reset Password");
            driver.Type("Enter Email or Phone", "nobody@example.com");
            driver.Tap("Submit");
            // An unknown contact is refused before any OTP is sent.
            Expect(driver, "Unable to send OTP, please check your contact method");
            driver.Tap("Phone");
            driver.Pick("Dial Code", "+91");
            driver.Type("Enter phone number", phone);
            driver.Tap("Submit");
            var otp = Otp(driver, phone);
            driver.Type("Enter OTP", otp == "111111" ? "222222" : "111111");
            driver.Type("Enter new password", "New@5678");
            driver.Type("Retype new password", "New@5678");
            driver.Tap("Submit");
            Expect(driver, "Unable to change password, please try again");
            driver.Type("Enter OTP", otp);
            driver.Tap("Submit");

            driver.WaitPage("Login");
            // After the reset the Login page comes back filled with the phone, and only the new
            // password gets through.
            driver.WaitText(phone);
            driver.Type("Password", "Pass@1234");
            driver.Tap("Login");
            Expect(driver, "Unable to login, please try again");
            driver.Type("Password", "New@5678");
            driver.Tap("Login");
            driver.WaitPage("Create PIN");
        }

        [Fact]
        public void PinAtStartGoesHomeOrLogsOut()
        {
            var driver = LogIn(NewUser());
            WaitHome(driver);

            Host.Clear();
            // Driver.Launch, unlike AppFixture.Launch, keeps the settings file, so the saved
            // session makes the app ask for the PIN; Host.Clear keeps the dialogs of the first run
            // from matching.
            driver = Driver.Launch();
            driver.WaitPage("Verify PIN");
            EnterPin(driver, "4321");
            Expect(driver, "Wrong PIN, you can try 4 times");
            EnterPin(driver);
            WaitHome(driver);

            Host.Clear();
            // The relaunch starts the count again at 4. Five wrong PINs show 4, 3, 2, 1 and 0
            // tries left, and the sixth logs out to Login and clears the Token.
            driver = Driver.Launch();
            for (var left = 4; left >= 0; left--)
            {
                EnterPin(driver, "4321");
                Expect(driver, "Wrong PIN, you can try " + left + " times");
            }
            EnterPin(driver, "4321");
            driver.WaitPage("Login");
            Assert.Equal("", Helper.GetSetting("Token"));
        }

        [Fact]
        public void LogOutClearsTheSession()
        {
            var driver = LogIn(NewUser());
            WaitHome(driver);
            driver.Tap("Log Out");

            driver.WaitPage("Login");
            Assert.Equal("", Helper.GetSetting("UserId"));
            // The cleared session persists, so a relaunch opens Login rather than Verify PIN.
            driver = Driver.Launch();
            driver.WaitPage("Login");
        }
    }
}
