/*
 * Tests the profile area after login: the profile view, contacts, contact verification, KYC,
 * change password, settings and login history. Each test seeds a user with AccountTests.NewUser
 * and, where it starts from home, uses Open to log in and go through My Profile to one item.
 * Assertions check both the screens and the user object held by the server's Store, read inside
 * Locked.
 */
using ElvaTor.Phone;
using ElvaTor.Server;
using Xamarin.Forms;
using Xunit;
using static ElvaTor.Tests.AccountTests;

namespace ElvaTor.Tests
{
    public class ProfileTests
    {
        static Driver Open(User user, string item)
        {
            var driver = LogIn(user);
            WaitHome(driver);
            driver.Tap("My Profile");
            driver.Tap(item);
            return driver;
        }

        /// <summary>
        /// Reads under the same lock on Store.Current that the tests hold when they change the
        /// store.
        /// </summary>
        static T Locked<T>(Func<T> read)
        {
            lock (Store.Current)
            {
                return read();
            }
        }

        [Fact]
        public void ProfileShowsTheUserAndOpensChangePassword()
        {
            var user = NewUser();
            var driver = Open(user, "View Profile");

            driver.WaitPage("Profile");
            driver.WaitText(user.Name);
            driver.WaitText(Email(user));
            driver.WaitText(user.Contacts[1].Contact);
            driver.Tap("Change Password");
            driver.WaitPage("Change Password");
        }

        [Fact]
        public void ContactsAddEditAndRemove()
        {
            var user = NewUser();
            var driver = Open(user, "Contacts");
            driver.WaitText(Email(user));
            driver.Tap("Add");
            driver.WaitPage("Add Contact");
            driver.Pick("Contact Type", "Phone");
            driver.Pick("Dial Code", "+44");
            driver.Type("Contact", "7700900123");
            driver.Tap("Save");
            driver.WaitPage("Contacts");
            driver.Tap("edit.png @ +44 7700900123");
            driver.WaitPage("Edit Contact");
            driver.Type("Contact", "7700900456");
            driver.Tap("Save");
            driver.WaitPage("Contacts");
            driver.WaitText("+44 7700900456");
            // The edited phone keeps its +44 dialling code and is no longer verified.
            Assert.Equal(("+44", false), Locked(() => (user.Contact("7700900456").DiallingCode, user.Contact("7700900456").Verified)));

            driver.Tap("trash.png @ +44 7700900456");
            driver.WaitDialog("Are you sure?");
            driver.Answer("Yes");
            driver.WaitFor(() => driver.Texts().Contains("+44 7700900456") ? null : "gone", "the row to go");
            Assert.Null(Locked(() => user.Contact("7700900456")));
            // Back to the two contacts NewUser created.
            Assert.Equal(2, user.Contacts.Count);
        }

        [Fact]
        public void VerifyContactMarksItVerified()
        {
            var user = NewUser(verified: false);
            // Only the email is left unverified, so it is the one the app asks to verify.
            user.Contacts[1].Verified = true;
            var driver = LogIn(user);
            Expect(driver, "Kindly verify your contacts");
            driver.Tap("Verify");
            driver.WaitPage("Verify Contact");
            var first = Otp(driver, Email(user));
            driver.Tap("Resend");
            // Waits until the OTP for the email differs from the first, which means the resent
            // code has arrived.
            var second = driver.WaitFor(() => Otp(driver, Email(user)) is var code && code != first ? code : null, "a second OTP");
            // The first code is rejected once a newer one has been sent; the second is accepted.
            driver.Type("Enter otp", first);
            driver.Tap("Verify");
            driver.WaitDialog("Unable to verify contact, please try again");
            driver.Answer("ok");
            driver.Type("Enter otp", second);
            driver.Tap("Verify");
            driver.WaitPage("Contacts");
            driver.WaitFor(() => driver.Texts().Contains("Verify") ? null : "all verified", "the contact verified");

            driver.Tap("Log Out");
            // With every contact verified, logging in again lands on the home page instead of the
            // prompt.
            LogIn(user, driver: driver);
            WaitHome(driver);
        }

        [Fact]
        public void KycSendsBankAndIdCardDetails()
        {
            // A user without KYC is sent to bank details, then to id card details; skipping both
            // reaches home.
            var user = NewUser(kyc: false);
            var driver = LogIn(user);
            driver.WaitPage("Account Verification");
            driver.Tap("Skip");
            driver.WaitPage("Id Card Details");
            driver.Tap("Skip");
            WaitHome(driver);
            driver.Tap("My Profile");
            driver.Tap("KYC");
            driver.WaitPage("Account Verification");
            driver.Tap("Save");
            Expect(driver, "All fields are mandatory");
            driver.Type("Enter bank name", "Example Bank");
            driver.Type("Enter account number", "12AB");
            driver.Type("Enter ifsc code", "EXMP0000001");
            driver.Type("Enter full name", user.Name);
            driver.Tap("Save");
            Expect(driver, "Invalid account number");
            driver.Type("Enter account number", "1234567890");
            // The field still shows the ten-digit number, so the seventeen-digit entry was not
            // taken in full.
            driver.Type("Enter account number", "12345678901234567");
            Assert.Contains("1234567890", driver.Texts());
            driver.Tap("Save");
            Expect(driver, "Bank details submitted successfully");

            driver.WaitPage("Id Card Details");
            // Submitted details wait for acceptance, so the status is Pending.
            Assert.Equal(("1234567890", "Pending"), Locked(() => (user.BankDetails.AccountNumber, user.BankDetails.Status.ToString())));
            driver.Type("Name on id card", user.Name);
            driver.Type("Id card number", "ID123456");
            driver.Tap("Save");
            Expect(driver, "Id card details submitted successfully");
            driver.WaitPage("Account Verification");
            Assert.Equal(("ID123456", "Pending"), Locked(() => (user.Identity.IdCardNumber, user.Identity.Status.ToString())));
        }

        [Fact]
        public void AcceptedBankDetailsCantBeEdited()
        {
            // NewUser's default bank details are already Accepted.
            var driver = Open(NewUser(), "KYC");
            driver.WaitText("1234567890");
            driver.Tap("Save");
            Expect(driver, "You can't edit Bank Details");
        }

        [Fact]
        public void ChangePasswordShowsErrorsThenLogsOut()
        {
            var user = NewUser();
            var driver = Open(user, "Change Password");
            driver.WaitPage("Change Password");
            driver.Tap("Submit");
            Expect(driver, "Please enter all details");
            driver.Type("Enter Old Password", "Wrong@1234");
            driver.Type("Enter New Password", "New@5678");
            // The mismatch is reported before the old password is checked.
            driver.Type("Enter Confirm Password", "New@567");
            driver.Tap("Submit");
            Expect(driver, "Passwords do not match");
            driver.Type("Enter Confirm Password", "New@5678");
            driver.Tap("Submit");
            Expect(driver, "Unable to change password, please try again");
            driver.Type("Enter Old Password", "Pass@1234");
            driver.Tap("Submit");

            driver.WaitPage("Login");
            // A successful change ends the session, and only the new password logs in.
            Assert.Equal("", Common.Helper.GetSetting("Token"));
            LogIn(user, "New@5678", driver);
            WaitHome(driver);
        }

        [Fact]
        public void SettingsSaveTwoStepLoginAndCurrency()
        {
            var user = NewUser();
            var driver = Open(user, "Settings");
            driver.WaitPage("Settings");
            driver.WaitText("USD");
            // The currency picker offers the Store's CurrencyRates keys, in the same order.
            Assert.Equal(Locked(() => Store.Current.CurrencyRates.Keys.ToList()), Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Picker>().Single().Items.ToList()));
            driver.Toggle("Two Step Login");
            driver.Pick("Currency", "INR");
            // Waits for both changes to reach the user's settings held by the server.
            driver.WaitFor(() => Locked(() => user.Settings["CURRENCY"] == "INR" && user.Settings["2STEPVERIFY"] == "1") ? "saved" : null, "the settings saved");
            driver.Back();
            driver.Tap("Settings");
            driver.WaitText("INR");
            Assert.True(Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Switch>().Single().IsToggled));

            driver.Tap("Log Out");
            driver.Type("Email or Phone", Email(user));
            driver.Type("Password", "Pass@1234");
            driver.Tap("Login");
            // Two-step login is now on, so login asks for verification.
            driver.WaitPage("Verification");
        }

        [Fact]
        public void LoginHistoryListsLoginsNewestFirst()
        {
            var user = NewUser();
            lock (Store.Current)
            {
                for (var i = 1; i <= 25; i++)
                {
                    user.Logins.Add(new() { LoggedOn = new DateTime(2024, 1, i), LoggedFrom = "10.0.0." + i });
                }
            }
            var driver = Open(user, "Login History");
            driver.WaitPage("Login history");
            driver.WaitFor(() => driver.Texts().Contains("10.0.0.1") ? "all" : null, "the second page");
            var rows = Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<ViewCell>().Select(c => string.Join(" | ", Host.Descendants(c).OfType<Label>().Select(l => l.Text))).ToList());
            // 26 rows: the 25 seeded logins plus the one Open made, which is newest and comes
            // first. The seeded rows follow from 25 January down to 1 January, with each row's
            // labels joined by " | ".
            Assert.Equal(26, rows.Count);
            Assert.EndsWith(user.Logins.Last().LoggedFrom, rows[0]);
            Assert.Equal("25 Jan 2024 12:00 AM | 10.0.0.25", rows[1]);
            Assert.Equal("01 Jan 2024 12:00 AM | 10.0.0.1", rows[25]);
        }
    }
}
