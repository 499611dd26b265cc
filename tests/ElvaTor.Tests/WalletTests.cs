/*
 * Drives the wallet screens (balance, deposit, withdraw, transaction history and bank transfer)
 * end to end and checks both what the pages show and what the shared Store.Current holds
 * afterwards. Each test seeds a user and balances in the store, logs in and navigates with Open,
 * then works the page through the driver. Every read or write of Store.Current happens inside a
 * lock on it, because the running app uses the same store. Rows turns the page's list cells into
 * label texts, Balance takes a snapshot of a user's funds, and TypeUntil retypes an entry until
 * the page reacts.
 */
using System.Reflection;
using Android.Content;
using ElvaTor.Phone;
using ElvaTor.Server;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;
using static ElvaTor.Tests.AccountTests;

namespace ElvaTor.Tests
{
    public class WalletTests
    {
        /// <summary>
        /// Creates a user through AccountTests.NewUser and sets the available amount of one coin,
        /// so a test starts with known funds in exactly one coin.
        /// </summary>
        static User Holder(CoinType coin, decimal amount, bool verified = true)
        {
            var user = AccountTests.NewUser(verified);
            lock (Store.Current)
            {
                Store.Current.Balance(user.Id, coin).Available = amount;
            }
            return user;
        }

        /// <summary>
        /// Logs the user in and opens a Wallet sub-page. A user with any unverified contact first
        /// gets a dialog that must be dismissed before the home page is usable. All returns true
        /// for an empty contact list, so a user with no contacts takes the home-page path.
        /// </summary>
        static Driver Open(User user, string item)
        {
            var driver = AccountTests.LogIn(user);
            if (user.Contacts.All(c => c.Verified))
            {
                AccountTests.WaitHome(driver);
            }
            else
            {
                driver.WaitDialog("Kindly verify your contacts");
                driver.Answer("Ok");
            }
            driver.Tap("Wallet");
            driver.Tap(item);
            return driver;
        }

        /// <summary>
        /// Copies Available and Pending into a new Balance while holding the lock, so an assertion
        /// compares a fixed snapshot rather than an object the app may still be changing.
        /// </summary>
        static Balance Balance(User user, CoinType coin)
        {
            lock (Store.Current)
            {
                var balance = Store.Current.Balance(user.Id, coin);
                return new Balance { Available = balance.Available, Pending = balance.Pending };
            }
        }

        /// <summary>
        /// The Android system clipboard, read after each copy action to prove the address really
        /// landed there.
        /// </summary>
        static ClipboardManager Clipboard => (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);

        [Fact]
        public void BalanceListsEveryCoinAndSearchNarrowsIt()
        {
            // Seeds 12.5 available USDT and 0.25 pending Bitcoin, so two different rows carry
            // non-zero figures.
            var user = Holder(CoinType.USDT, 12.5m);
            lock (Store.Current)
            {
                Store.Current.Balance(user.Id, CoinType.Bitcoin).Pending = 0.25m;
            }
            var driver = Open(user, "Balance");
            driver.WaitText("12.50000000");
            driver.WaitText("0.25000000");
            // Index 1 of each row is the coin name, and this pins the display order of the four
            // coins.
            Assert.Equal(new[] { "Bitkin", "Bitcoin", "USDT", "INR" }, Rows(driver).Select(r => r[1]));
            // Bitcoin has nothing available and 0.25 pending, shown with eight decimals as
            // 0.25000000; the pending amount appears both in the coin's main figure and under
            // Pending balance.
            Assert.Equal(new[] { "Coin", "Bitcoin", "0.25000000", "Total Balance", "Available balance", "0.00000000", "Pending balance", "0.25000000" }, Rows(driver)[1]);

            // The search box has no placeholder, so it is found by the empty string; "bit" keeps
            // both names that begin with "Bit", so the match does not depend on case.
            driver.Type("", "bit");
            Assert.Equal(new[] { "Bitkin", "Bitcoin" }, Rows(driver).Select(r => r[1]));
        }

        [Fact]
        public void DepositShowsTheAddressesAndCopiesThem()
        {
            var user = Holder(CoinType.USDT, 30);
            var driver = Open(user, "Deposit");
            driver.WaitText("Coins will be deposited immediately after 12 network confirmations");
            driver.WaitText("btk1q");
            // The Bitkin wallet on the app's own network is looked up in the store, so the page is
            // checked against the address the server assigned.
            var bitkin = Address(user, CoinType.Bitkin, Network.Own);
            driver.WaitText(bitkin);
            Expect(driver, "Address copied!", () => driver.Tap("Address Copy"));
            Assert.Equal(bitkin, Clipboard.Text);

            // Switching the coin from Bitkin to USDT reloads the balance (30 seeded), the
            // confirmation count, and the default BEP20 address.
            driver.Pick("Bitkin", "USDT");
            driver.WaitText("30.00000000");
            driver.WaitText("after 20 network confirmations");
            driver.WaitText("Send only BEP20 to this deposite address");
            driver.WaitText(Address(user, CoinType.USDT, Network.BinanceSC));
            lock (Store.Current)
            {
                // The user must hold exactly four USDT wallets in the store.
                Assert.Equal(4, Store.Current.Wallets.Count(w => w.UserId == user.Id && w.Coin == CoinType.USDT));
            }
            driver.Tap("TRC20");
            var tron = Address(user, CoinType.USDT, Network.Tron);
            // Tron addresses begin with "T", which confirms the TRC20 tab selected a Tron wallet.
            Assert.StartsWith("T", tron);
            driver.WaitText(tron);
            driver.WaitText("Send only TRC20 to this deposite address");
            Expect(driver, "Address copied!", () => driver.Tap(tron));
            Assert.Equal(tron, Clipboard.Text);

            driver.Tap("Show QR Code");
            var popup = driver.WaitPage(p => p is ElvaTor.Views.Popups.Barcode, "the QR code");
            // The barcode control is read on the UI thread through Host.Run, and Single fails
            // unless the popup holds exactly one.
            Assert.Equal(tron, Host.Run(() => Host.Descendants(popup).OfType<ZXing.Net.Mobile.Forms.ZXingBarcodeImageView>().Single().BarcodeValue));
            // The clipboard is cleared so the next assertion proves the popup's own copy wrote it,
            // not the earlier copy from the page.
            Clipboard.Text = "";
            Expect(driver, "Copied!", () => driver.Tap(tron));
            Assert.Equal(tron, Clipboard.Text);
            driver.Tap("Close");
            driver.WaitPage("Deposit");
        }

        [Fact]
        public void WithdrawSendsToAnotherUserWhoSeesItReceived()
        {
            var sender = Holder(CoinType.USDT, 100);
            sender.Settings.Remove("CURRENCY"); // as a user signed up through the app: the phone's region gives the currency
            var receiver = AccountTests.NewUser();
            string address;
            lock (Store.Current)
            {
                // The receiver's Ethereum USDT address is what the sender later feeds in through
                // the scanner.
                address = Store.Current.Wallet(receiver.Id, CoinType.USDT, Network.Ethereum).WalletAddress;
            }
            var driver = Open(sender, "Withdraw");
            driver.WaitText("0.00000000 BTC");
            // 6425 in the phone's currency converts to 0.10000000 BTC, which TypeUntil waits to
            // see.
            TypeUntil(driver, "Amount in currency", "6425", "0.10000000");
            driver.WaitText("Withdraw fee: 0.0002 BTC");

            driver.Pick("Select coin", "USDT");
            driver.WaitText("100.00000000 USDT");
            driver.Pick("Select network type", "ERC20");
            // Withdrawing 50 USDT over ERC20 carries a fee of 1 USDT.
            TypeUntil(driver, "Amount to withdraw", "50", "Withdraw fee: 1 USDT");
            driver.Tap("qr.png");
            // Hands the receiver's address to the scanner, as if the camera had read it.
            driver.Scan(address);
            driver.WaitDialog("Scanned Barcode");
            driver.Answer("OK");
            driver.WaitText(address);
            driver.Tap("WITHDRAW");
            driver.WaitPage("Verify PIN");
            AccountTests.EnterPin(driver);
            driver.WaitDialog("Coins sent successfully");
            driver.Answer("Ok");
            AccountTests.WaitHome(driver);
            // The sender pays 50 plus the 1 USDT fee (100 − 51 = 49), and the receiver, who
            // started with nothing, gets exactly 50.
            Assert.Equal((49m, 50m), (Balance(sender, CoinType.USDT).Available, Balance(receiver, CoinType.USDT).Available));

            driver = Open(receiver, "Transaction");
            driver.WaitText("Received");
            // The receiver has a single transaction row whose first four labels give the amount
            // and direction.
            Assert.Equal(new[] { "Amount:", "50.0", "Received", "Txn Id:" }, Rows(driver).Single().Take(4));
            Assert.Contains(address, Rows(driver).Single());
        }

        [Fact]
        public void WithdrawChecksTheFieldsTheBalanceAndThePin()
        {
            var user = Holder(CoinType.USDT, 10);
            var driver = Open(user, "Withdraw");
            driver.WaitText("0.00000000 BTC");
            driver.Pick("Select coin", "USDT");
            driver.WaitText("10.00000000 USDT");
            // Validation order: the missing network is reported first, then the empty amount and
            // address.
            Expect(driver, "Kindly select the network type", () => driver.Tap("WITHDRAW"));
            driver.Answer("Ok");
            driver.Pick("Select network type", "BEP20");
            Expect(driver, "Please fill all the details", () => driver.Tap("WITHDRAW"));
            driver.Answer("Ok");

            // 20 exceeds the 10 USDT balance, so the request passes the form but fails once the
            // PIN is entered.
            driver.Type("Amount to withdraw", "20");
            driver.Type("Receiver's wallet address", "0x00000000000000000000000000000000000000aa");
            driver.Tap("WITHDRAW");
            driver.WaitPage("Verify PIN");
            Expect(driver, "Unable to withdraw coins, please try again", () => AccountTests.EnterPin(driver));
            driver.Answer("Ok");

            driver.Type("Amount to withdraw", "5");
            driver.Tap("WITHDRAW");
            driver.WaitPage("Verify PIN");
            // A wrong PIN gives a warning, and backing out of the PIN page reports that it could
            // not be verified.
            Expect(driver, "Wrong PIN, you can try 4 times, after that your account will be logged out", () => AccountTests.EnterPin(driver, "9999"));
            driver.Answer("Ok");
            Expect(driver, "Unable to verify PIN, please try again", () => driver.Back());
            driver.Answer("Ok");
            driver.Tap("WITHDRAW");
            driver.WaitPage("Verify PIN");
            // None of the failed attempts touched the store: the balance is still 10 and no
            // transaction was recorded.
            Assert.Equal(10m, Balance(user, CoinType.USDT).Available);
            lock (Store.Current)
            {
                Assert.DoesNotContain(Store.Current.Transactions, t => t.UserId == user.Id);
            }
        }

        [Fact]
        public void TransactionsArePagedAndFilteredByCoinAndType()
        {
            var user = AccountTests.NewUser();
            var driver = Open(user, "Transaction");
            driver.WaitText("No Transactions yet");
            lock (Store.Current)
            {
                // 22 Bitcoin receipts plus two USDT entries make 24 rows, more than one page.
                for (var i = 0; i < 22; i++)
                {
                    Store.Current.Record(user.Id, WalletTransactionType.Received, CoinType.Bitcoin, 0.01m, "bc1qpaged");
                }
                Store.Current.Record(user.Id, WalletTransactionType.Received, CoinType.USDT, 3, "0xdeposit");
                Store.Current.Record(user.Id, WalletTransactionType.Sent, CoinType.USDT, 7, "0xwithdraw");
            }
            // The records are added after the page has loaded, so it is left and reopened to load
            // them.
            driver.Back();
            AccountTests.WaitHome(driver);
            driver.Tap("Transaction");
            // The callback returns null to keep waiting and a non-null value once all 24 rows are
            // listed.
            driver.WaitFor(() => Rows(driver).Count == 24 ? "" : null, "24 transactions on two pages");
            // The Sent USDT entry was recorded last and heads the list.
            Assert.Equal(new[] { "Amount:", "7", "Sent" }, Rows(driver)[0].Take(3));

            driver.Pick("Coin Types", "USDT");
            driver.WaitFor(() => Rows(driver).Count == 2 ? "" : null, "the USDT transactions");
            // With the server unreachable, changing the type filter shows a load error; the same
            // pick is repeated later once the server is back.
            AppFixture.Unreachable(() => Expect(driver, "Unable to load data, please try again", () => driver.Pick("Transaction Types", "Deposit")));
            driver.Answer("Ok");
            driver.Pick("Transaction Types", "Withdraw");
            driver.WaitFor(() => Rows(driver).Count == 1 ? "" : null, "the USDT withdrawal");
            Assert.Contains("0xwithdraw", Rows(driver)[0]);
            driver.Pick("Transaction Types", "Deposit");
            driver.WaitFor(() => Rows(driver).Count == 1 && Rows(driver)[0].Contains("0xdeposit") ? "" : null, "the USDT deposit");

            // Leaving for Balance and returning keeps the Withdraw type filter: after only the
            // coin is picked again, the list still holds just the withdrawal.
            driver.Pick("Transaction Types", "Withdraw");
            driver.WaitFor(() => Rows(driver).Count == 1 && Rows(driver)[0].Contains("0xwithdraw") ? "" : null, "the USDT withdrawal again");
            driver.Tap("Balance");
            driver.WaitPage("Balance");
            driver.Back();
            driver.WaitPage("Transaction");
            Thread.Sleep(1000);
            driver.Pick("Coin Types", "USDT");
            driver.WaitFor(() => Rows(driver).Count == 1 && Rows(driver)[0].Contains("0xwithdraw") ? "" : null, "the USDT withdrawal after coming back");
        }

        [Fact]
        public void BankTransferHoldsTheAmountUntilCancelled()
        {
            var user = Holder(CoinType.INR, 1500);
            var driver = Open(user, "Bank Transfer");
            driver.WaitText("Approved");
            driver.WaitText("1500");
            // Transferring 500 shows 490 INR received and a 10 INR fee.
            TypeUntil(driver, "Amount to transfer", "500", "490 INR");
            driver.WaitText("10 INR");
            // the page asks whether the contacts are verified as it opens; until the answer is in, Transfer refuses
            driver.WaitFor(() => Host.Run(() => (bool)driver.CurrentPage.GetType().GetField("IsUserContactVerified", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver.CurrentPage)) ? "" : null, "the contacts checked");
            // Two clicks in one UI-thread step must create only one request: afterwards 1000 is
            // available (1500 − 500), not 500.
            Expect(driver, "Withdraw request has been initiated, it may take upto 2 hrs for completion.", () => Host.Run(() =>
            {
                var transfer = Host.Descendants(driver.CurrentPage).OfType<Button>().Single(b => b.Text == "Transfer");
                transfer.SendClicked();
                transfer.SendClicked();
            }));
            driver.WaitText("1000");
            // The remaining 1000 is transferred (990 after the fee), leaving nothing available and
            // 1500 pending (500 + 1000).
            TypeUntil(driver, "Amount to transfer", "1000", "990 INR");
            Expect(driver, "Withdraw request has been initiated, it may take upto 2 hrs for completion.", () => driver.Tap("Transfer"));
            Assert.Equal((0m, 1500m), (Balance(user, CoinType.INR).Available, Balance(user, CoinType.INR).Pending));

            // The withdrawals list first fails with the server unreachable, then Refresh reloads
            // it.
            AppFixture.Unreachable(() => Expect(driver, "Unable to load data, please try again", () => driver.Tap("Bank Withdrawals")));
            driver.Answer("Ok");
            driver.Refresh();
            driver.WaitText("Pending");
            // Cancelling the 1000 request (shown as 990) returns the whole 1000 including its fee:
            // 1000 available, 500 still pending.
            Expect(driver, "Your withdrawal request has been cancelled", () => driver.Tap("Pending @ 990"));
            Assert.Equal((1000m, 500m), (Balance(user, CoinType.INR).Available, Balance(user, CoinType.INR).Pending));
            driver.WaitText("Cancelled");
            // The cancelled row's last label is filled in rather than left as "-".
            Assert.NotEqual("-", Rows(driver).Single(r => r.Contains("Cancelled")).Last());
        }

        [Fact]
        public void BankTransferChecksDetailsAmountBalanceAndContacts()
        {
            var pending = Holder(CoinType.INR, 500);
            lock (Store.Current)
            {
                // Resets the bank details status to its default, so the page shows them as Pending
                // instead of Approved.
                pending.BankDetails.Status = default;
            }
            var driver = Open(pending, "Deposit");
            // With connectivity off, opening Bank Transfer fails with the connection message; it
            // is turned back on before any other step.
            CrossConnectivity.NetworkOn = false;
            Expect(driver, "Unable to connect, please check internet connection", () => driver.Tap("Bank Transfer"));
            CrossConnectivity.NetworkOn = true;
            driver.Back();
            // The offline attempt must not have left errors on the host.
            Assert.Empty(Host.Errors);
            driver.Tap("Bank Transfer");
            driver.WaitText("Pending");
            Expect(driver, "Your bank details must be approved", () => driver.Tap("Transfer"));
            driver.Answer("Ok");

            var unverified = Holder(CoinType.INR, 500, verified: false);
            driver = Open(unverified, "Bank Transfer");
            driver.WaitText("Approved");
            // Validation order: empty amount, then 5 (which nets −5 INR after the 10 INR fee),
            // then more than the 500 balance, and only then the unverified contacts.
            Expect(driver, "Enter amount to withdraw", () => driver.Tap("Transfer"));
            TypeUntil(driver, "Amount to transfer", "5", "-5 INR");
            Expect(driver, "Enter valid amount to withdraw", () => driver.Tap("Transfer"));
            driver.Type("Amount to transfer", "1000");
            Expect(driver, "Balance is low to process the request", () => driver.Tap("Transfer"));
            driver.Type("Amount to transfer", "400");
            Expect(driver, "Kindly verify your contacts before placing a withdrawal request", () => driver.Tap("Transfer"));
            // None of the rejected attempts moved funds or created a withdrawal request for either
            // user.
            Assert.Equal(500m, Balance(unverified, CoinType.INR).Available);
            lock (Store.Current)
            {
                Assert.DoesNotContain(Store.Current.WithdrawalRequests, r => r.UserId == pending.Id || r.UserId == unverified.Id);
            }
        }

        /// <summary>
        /// Clears the entry and types the whole text again on each attempt, so retries never append
        /// to earlier input. It stops once a label equal to shown appears, and the quoted text
        /// becomes the wait's description.
        /// </summary>
        static void TypeUntil(Driver driver, string placeholder, string text, string shown)
        {
            driver.WaitFor(() =>
            {
                driver.Type(placeholder, "");
                driver.Type(placeholder, text);
                return driver.Texts().Contains(shown) ? shown : null;
            }, "\"" + shown + "\"");
        }

        static string Address(User user, CoinType coin, Network network)
        {
            lock (Store.Current)
            {
                // Single throws unless exactly one wallet matches this user, coin and network.
                return Store.Current.Wallets.Single(w => w.UserId == user.Id && w.Coin == coin && w.Network == network).WalletAddress;
            }
        }

        static List<List<string>> Rows(Driver driver)
        {
            // Runs on the UI thread; each ViewCell becomes the texts of its labels in tree order,
            // and a page with no cells gives an empty list.
            return Host.Run(() => Host.Descendants(driver.CurrentPage).OfType<ViewCell>()
                .Select(c => Host.Descendants(c).OfType<Label>().Select(l => l.Text).ToList()).ToList());
        }
    }
}
