/*
 * Drives the app through creating, editing and sharing referrals, the friends list built from
 * sign-ups that use a referral id, the support chat, and the error messages of both features. Each
 * test logs in a user, moves through pages by their visible text with the Driver, then reads
 * Store.Current under its lock to prove what reached the server. OpenReferrals and ReferralIds are
 * the shared steps. The support test wraps the message handler in Api.Handlers to count page
 * requests, and puts the original back in a finally block.
 */
using Android.Content;
using ElvaTor.Phone;
using ElvaTor.Server;
using ElvaTor.Views.Popups;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace ElvaTor.Tests
{
    public class ReferralSupportTests
    {
        /// <summary>
        /// Logs in, waits for the home page and opens Referrals from My Profile. For a user with no
        /// referrals this lands on Create Referral, which the callers then wait for.
        /// </summary>
        static Driver OpenReferrals(User user)
        {
            var driver = AccountTests.LogIn(user);
            AccountTests.WaitHome(driver);
            driver.Tap("My Profile");
            driver.Tap("Referrals");
            return driver;
        }

        static List<ReferralId> ReferralIds(User user)
        {
            // Store.Current is read under its lock, as every store access in these tests is.
            lock (Store.Current)
            {
                return Store.Current.ReferralIdsOf(user.Id);
            }
        }

        [Fact]
        public void ReferralIsCreatedListedUpdatedAndShared()
        {
            var user = AccountTests.NewUser();
            var driver = OpenReferrals(user);
            driver.WaitPage("Create Referral");
            // Tapping 5% gives the friend 5 and the user 15. The second referral below taps 10%
            // and gets 10, so in both cases the two shares add up to 20.
            driver.Tap("5%");
            driver.WaitText("15%");
            driver.Type("Enter note", "For Bob");
            driver.Tap("Save");
            driver.WaitDialog("Referral has been saved!");
            var referral = Assert.Single(ReferralIds(user));
            // The new id is 8 characters long. The list row shows commission, id and note in that
            // order.
            Assert.Equal((15f, 5f, "For Bob", 8), (referral.Commission, referral.FriendCommission, referral.Note, referral.Id.Length));
            driver.WaitPage("Referrals");
            driver.WaitText(referral.Id);
            Assert.Equal(new[] { "15%", referral.Id, "For Bob" }, driver.Texts());

            driver.Tap(referral.Id);
            driver.WaitPage("Update Referral");
            Assert.Contains("15%", driver.Texts());
            driver.Tap("copy");
            driver.WaitDialog("Referral Id copied!");
            // The copy button must put exactly the referral id on the Android clipboard.
            Assert.Equal(referral.Id, ((ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService)).Text);
            driver.Tap("link");
            // The link dialog must show the sign-up address ending in this referral id.
            driver.WaitText("https://evvira.example/Signup?reference=" + referral.Id);
            driver.Tap("Close");
            driver.Tap("qr");
            // The QR button opens a Barcode page, which also shows the id as text.
            driver.WaitPage(p => p is Barcode);
            Assert.Contains(referral.Id, driver.Texts());
            driver.Tap("Close");
            driver.Type("Enter note", "For Carol");
            driver.Tap("Save");
            driver.WaitPage("Referrals");
            driver.WaitText("For Carol");

            driver.Tap("Add");
            driver.WaitPage("Create Referral");
            driver.Tap("10%");
            driver.WaitText("10%");
            driver.Tap("Save");
            driver.WaitPage("Referrals");
            // The lambda gives null until the store holds two referrals, then gives the list
            // itself, which becomes ids. The second referral was saved without a note, so its Note
            // is null.
            var ids = driver.WaitFor(() => ReferralIds(user) is var r && r.Count == 2 ? r : null, "the second referral");
            Assert.Equal(new[] { ("For Carol", 15f), (null, 10f) }, ids.Select(r => (r.Note, r.Commission)));
            driver.WaitText(ids[1].Id);
            // The rows keep store order: the edited first referral, then the new one, which has no
            // note line.
            Assert.Equal(new[] { "15%", ids[0].Id, "For Carol", "10%", ids[1].Id }, driver.Texts());
        }

        [Fact]
        public void FriendWhoSignsUpWithTheReferralIdIsListedPageByPage()
        {
            var user = AccountTests.NewUser();
            var driver = OpenReferrals(user);
            driver.WaitPage("Create Referral");
            driver.Tap("Save");
            driver.WaitPage("Referrals");
            // Saving without tapping a share or typing a note still creates one referral, and its
            // id is the one the friend signs up with.
            var id = Assert.Single(ReferralIds(user)).Id;
            driver.Tap("Friends");
            driver.WaitDialog("No friends found");
            AppFixture.RefreshOffline(driver);

            driver.Tap("Log Out");
            driver.WaitPage("Login");
            driver.Tap("Sign up");
            driver.WaitPage("Register");
            // The email is built from the referral id. The phone is 7 followed by a random number
            // from 100000000 to 999999998, giving ten digits.
            var email = "bob" + id.ToLowerInvariant() + "@example.com";
            driver.Type("Full Name", "Bob Friend");
            driver.Pick("Dial Code", "+91");
            driver.Type("Phone", "7" + Random.Shared.Next(100000000, 999999999));
            driver.Type("Email", email);
            driver.Type("Password", "Pass@1234");
            driver.Type("Confirm Password", "Pass@1234");
            driver.Pick("Country", "India");
            driver.Type("Enter Referral Id (Optional)", id);
            driver.Tap("Submit");
            AccountTests.Expect(driver, "Account has been created successfully");
            Assert.Equal(id, Store.Current.UserByContact(email).ReferredBy);
            // Twenty more friends are created straight in the store, with CreatedOn 1 to 20 days
            // back. Bob, created now, is therefore the newest of the 21 and must come first.
            for (var i = 0; i < 20; i++)
            {
                var friend = AccountTests.NewUser();
                lock (Store.Current)
                {
                    (friend.ReferredBy, friend.CreatedOn) = (id, DateTime.Now.AddDays(-1 - i));
                }
            }

            AccountTests.LogIn(user, driver: driver);
            AccountTests.WaitHome(driver);
            driver.Tap("My Profile");
            driver.Tap("Referrals");
            driver.WaitText(id);
            driver.Tap("Friends");
            // The dialog is awaited before the rows are read. The list must then hold all 21
            // friends, newest first, each with this referral id.
            driver.WaitDialog("No friends yet");
            var rows = Host.Run(() => ((ListView)Host.Descendants(Host.CurrentPage).First(e => e is ListView)).TemplatedItems.Select(c => c.BindingContext).Cast<ElvaTor.OrdersApi.ReferenceUser>().ToList());
            Assert.Equal(21, rows.Count);
            Assert.Equal(("Bob Friend", id), (rows[0].Name, rows[0].ReferenceId));
            Assert.All(rows, r => Assert.Equal(id, r.ReferenceId));
            Assert.Equal(rows.OrderByDescending(r => r.CreatedOn), rows);
            var texts = driver.Texts();
            // The first row's texts are the Name heading, the date, the name, the Reference Id
            // label and the id. texts[1] only has to start with the date in dd MMM yyyy form.
            Assert.Equal(("Name", "Bob Friend", "Reference Id :", id), (texts[0], texts[2], texts[3], texts[4]));
            Assert.StartsWith(rows[0].CreatedOn.ToString("dd MMM yyyy"), texts[1]);
        }

        static List<string> Messages()
        {
            // Reads the Message of each templated item in the page's single ListView, in list
            // order, on the Host side.
            return Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<ListView>().Single().TemplatedItems.Select(c => ((ElvaTor.OrdersApi.SupportMessage)c.BindingContext).Message).ToList());
        }

        [Fact]
        public void SupportChatShowsTheConversationAndSendsMessages()
        {
            // Uses a user already in the store that has an earlier conversation, logged in with
            // its own password.
            var user = Store.Current.UserById("5f1c0a7e2b9d4c3e8a6f0d1b2c3d4e5f");
            var driver = AccountTests.LogIn(user, "Demo@1234");
            AccountTests.WaitHome(driver);
            driver.Tap("Support");
            driver.WaitText("Bank withdrawals reach your account within 2 working days.");
            // Side finds the last label with the given text and reads the alignment of the Frame
            // two parents up: Start for exchange replies, End for the user's own messages.
            LayoutAlignment Side(string message) => Host.Run(() => ((Frame)Host.Descendants(Host.CurrentPage).OfType<Label>().Last(l => l.Text == message).Parent.Parent).HorizontalOptions.Alignment);
            Assert.Equal(LayoutAlignment.Start, Side("Bank withdrawals reach your account within 2 working days."));
            Assert.Equal(LayoutAlignment.End, Side("How long does a bank withdrawal take?"));

            driver.Type("Describe your problem here ...", "My deposit has not arrived");
            driver.Tap("Send");
            // Waiting for exactly one label with this text shows the sent message was added once.
            driver.WaitFor(() => Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Label>().Count(l => l.Text == "My deposit has not arrived")) == 1 ? "" : null, "the sent message");
            Assert.Equal(LayoutAlignment.End, Side("My deposit has not arrived"));
            driver.Type("Describe your problem here ...", "It was sent an hour ago");
            // The second message is sent by firing the entry's Completed event instead of tapping
            // the Send button.
            Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Entry>().Single().SendCompleted());
            driver.WaitFor(() => Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Label>().Count(l => l.Text == "It was sent an hour ago")) == 1 ? "" : null, "the completed message");
            lock (Store.Current)
            {
                // The last two of this user's messages in the store must be the two just sent,
                // both on the user side.
                var sent = Store.Current.SupportMessages.Where(m => m.UserId == user.Id).TakeLast(2).ToList();
                Assert.Equal(new[] { "My deposit has not arrived", "It was sent an hour ago" }, sent.Select(m => m.Message));
                Assert.All(sent, m => Assert.Equal(SupportMessageSide.User, m.MessageSide));
                for (var i = 0; i < 30; i++)
                {
                    // The thirty replies are dated 1 to 30 minutes ahead, so they sort after
                    // everything already there. shown is the full list expected after a reload.
                    Store.Current.SupportMessages.Add(new SupportMessage { UserId = user.Id, Message = "Answer " + i, MessageSide = SupportMessageSide.Exchange, CreatedOn = DateTime.Now.AddMinutes(i + 1) });
                }
            }
            var shown = Messages().Concat(Enumerable.Range(0, 30).Select(i => "Answer " + i)).ToList();
            var pages = 0;
            var read = Api.Handlers["Support/GetSupportMessages"];
            // The wrapper counts each request for a page of messages and passes it on to the saved
            // handler.
            Api.Handlers["Support/GetSupportMessages"] = (body, context) =>
            {
                pages++;
                return read(body, context);
            };
            try
            {
                driver.Back();
                driver.Tap("Support");
                driver.WaitFor(() => Messages().Count == shown.Count ? "" : null, "every message, page by page");
                // The pause lets any further page request arrive and be counted before the handler
                // is put back.
                Thread.Sleep(500);
            }
            finally
            {
                // Restoring the handler in finally keeps the original for later tests, even when
                // the wait fails.
                Api.Handlers["Support/GetSupportMessages"] = read;
            }
            Assert.Equal(shown, Messages());
            // The old messages plus the 30 answers must arrive in exactly three page requests.
            Assert.Equal(3, pages);
            // The conversation starts oldest first: the user's question, then the reply.
            Assert.Equal(new[] { "How long does a bank withdrawal take?", "Bank withdrawals reach your account within 2 working days." }, shown.Take(2));
        }

        [Fact]
        public void ErrorsAreToldAndNothingIsSaved()
        {
            var user = AccountTests.NewUser();
            var driver = OpenReferrals(user);
            driver.WaitPage("Create Referral");
            // Going back from the Create Referral page opened on entry must leave the app on
            // Referrals. After a second it must still be there, not reopen Create Referral.
            driver.Back();
            driver.WaitPage("Referrals");
            Thread.Sleep(1000);
            Assert.Equal("Referrals", driver.Title);
            driver.Tap("Add");
            driver.WaitPage("Create Referral");
            // With the network switched off, Save must show the connection toast instead of
            // saving.
            CrossConnectivity.NetworkOn = false;
            driver.Tap("Save");
            driver.WaitDialog("Unable to connect, check your internet connection");
            CrossConnectivity.NetworkOn = true;
            driver.Tap("Support");
            driver.WaitPage(p => p is ElvaTor.Views.Support.ChatSupport);
            driver.Tap("Send");
            driver.WaitDialog("Enter text to send");
            // 2001 characters is one over the 2000 the dialog names.
            driver.Type("Describe your problem here ...", new string('a', 2001));
            driver.Tap("Send");
            driver.WaitDialog("Message length should be 2000 characters");
            driver.Type("Describe your problem here ...", "Hello");
            CrossConnectivity.NetworkOn = false;
            driver.Tap("Send");
            driver.WaitDialog("Unable to connect, please check internet connection");
            CrossConnectivity.NetworkOn = true;
            // None of the failed actions may have stored a referral or a support message for this
            // user.
            Assert.Empty(ReferralIds(user));
            lock (Store.Current)
            {
                Assert.DoesNotContain(Store.Current.SupportMessages, m => m.UserId == user.Id);
            }
        }
    }
}
