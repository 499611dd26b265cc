/*
 * Tests trading on the shared test server through the app and directly. In the app they cover the
 * dashboard's order form and book, the pair choice, the markets list and the orders list.
 * Directly, they match orders through the orders API client. Helpers give new traders balances in
 * Store.Current, write session tokens straight into the store and place orders over HTTP without
 * going through the app. FreshMarket cancels the open orders and records a new Bitkin rate, so
 * each test starts on an empty book. Until and Joined poll under the store lock until the app has
 * caught up. Each asserted balance carries 0.1% of the trade's value on top, as worked out at the
 * asserts.
 */
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using ElvaTor.Phone;
using ElvaTor.Server;
using Xamarin.Forms;
using Xunit;
using static ElvaTor.Tests.AccountTests;
using Api = ElvaTor.OrdersApi;

namespace ElvaTor.Tests
{
    public class TradingTests
    {
        /// <summary>
        /// Makes a new user and sets its available INR and Bitkin balances directly in the store.
        /// </summary>
        static User Trader(decimal inr, decimal btk)
        {
            var user = AccountTests.NewUser();
            lock (Store.Current)
            {
                Store.Current.Balance(user.Id, CoinType.INR).Available = inr;
                Store.Current.Balance(user.Id, CoinType.Bitkin).Available = btk;
            }
            return user;
        }

        /// <summary>
        /// Stores a session valid for one hour under a random token, so the API can be called
        /// without logging in through the app.
        /// </summary>
        static string Token(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (Store.Current)
            {
                Store.Current.Tokens[token] = new Session { UserId = user.Id, Validity = DateTime.Now.AddHours(1) };
            }
            return token;
        }

        static void FreshMarket()
        {
            lock (Store.Current)
            {
                // Each order still open is released as cancelled, so earlier tests leave nothing
                // to match against.
                foreach (var order in Store.Current.Orders.Where(o => o.Status == OrderStatus.Open))
                {
                    Store.Current.Release(order, OrderStatus.Cancelled);
                }
                Store.Current.RateHistory.Add(new CoinRate { Coin = CoinType.Bitkin, Rate = 0.12m, Time = DateTime.Now });
            }
        }

        static Api.ExchangeClient Exchange() => new Api.ExchangeClient(new HttpClient { BaseAddress = new Uri(AppFixture.ServerAddress + "/") });

        /// <summary>
        /// Sends one order over HTTP and returns the server's answer. An empty string means the
        /// order was refused, as the asserts in CrossingOrdersMatchAtTheRestingPrice show.
        /// </summary>
        static string Place(User user, Api.OrderSide side, decimal price, decimal coins, Api.OrderType type = Api.OrderType.Limit, Api.CoinType target = Api.CoinType.Bitkin, Api.CoinType reference = Api.CoinType.INR)
        {
            var order = new Api.CoinOrder { UserId = user.Id, OrderSide = side, OrderType = type, Price = price, Coins = coins, TargetCurrency = target, ReferenceCurrency = reference };
            return Exchange().CreateOrderAsync(user.Id, Token(user), order).GetAwaiter().GetResult();
        }

        static Balance Balance(User user, CoinType coin)
        {
            lock (Store.Current)
            {
                return Store.Current.Balance(user.Id, coin);
            }
        }

        static CoinOrder Stored(string orderId)
        {
            lock (Store.Current)
            {
                return Store.Current.Orders.Single(o => o.OrderId == orderId);
            }
        }

        /// <summary>
        /// Polls with the store locked while the condition runs, and returns the description once
        /// the condition holds.
        /// </summary>
        static void Until(Driver driver, Func<bool> condition, string what)
        {
            driver.WaitFor(() => { lock (Store.Current) return condition() ? what : null; }, what);
        }

        static void Joined(Driver driver, string group)
        {
            // Waits until the dashboard's hub connection has an id and the hub lists that id in
            // the given group.
            Until(driver, () => ElvaTor.Views.Home.Dashboard.CoinRateHubConnection?.ConnectionId is string id && CoinRateHub.Members.Contains((id, group)), "the dashboard in the group " + group);
        }

        static void Reopen(Driver driver, Page dashboard)
        {
            // The dashboard's first toolbar item opens Markets. Going back brings the dashboard up
            // again, which the tests use to make it load again.
            Host.Run(() => dashboard.ToolbarItems[0].Activate());
            driver.WaitPage(p => p is ElvaTor.Views.Home.Markets, "markets");
            driver.Back();
            AccountTests.WaitHome(driver);
        }

        [Fact]
        public void DashboardPlacesALimitOrderThatFillsAndCancels()
        {
            FreshMarket();
            var buyer = Trader(100000, 0);
            var seller = Trader(0, 500);
            var driver = AccountTests.LogIn(buyer);
            AccountTests.WaitHome(driver);
            driver.WaitText("⇋ BTK/INR");
            driver.WaitText("INR 9.9600");
            Joined(driver, "Bitkin_INR");
            driver.Tap("Sell");
            driver.WaitText("0.00000000BTK");
            driver.Tap("Buy");
            // Sell shows the empty BTK balance and Buy shows the 100000 INR balance, each with
            // eight decimals.
            driver.WaitText("100000.00000000INR");
            driver.Type("Price(INR)", "10");
            driver.Type("Amount(BTK)", "100");
            Expect(driver, "Order has been created!", () => driver.Tap("Buy"));
            // 100 BTK at 10 costs 1000 INR, yet 1001 is held: the extra 1 is 0.1% of 1000.
            Until(driver, () => Balance(buyer, CoinType.INR).Pending == 1001m, "1001 INR held");
            driver.WaitFor(() => driver.Texts().Count(t => t == "100.00") == 2 ? "" : null, "the order in open orders and the book");

            // The sell at 9.5 crosses the bid at 10 and fills at 10. The buyer gets 40 BTK and the
            // seller gets 400 less 0.4, which is 399.6 INR. 60 BTK of the bid remain.
            Place(seller, Api.OrderSide.Sell, 9.5m, 40);
            Until(driver, () => Balance(buyer, CoinType.Bitkin).Available == 40 && Balance(seller, CoinType.INR).Available == 399.6m, "40 BTK filled at 10");
            driver.WaitText("60.00");
            // A sell at 11 is above the bid, so it stays in the book.
            Place(seller, Api.OrderSide.Sell, 11, 30);
            driver.WaitText("11.0000");
            Expect(driver, "Select", () => driver.Tap("4 decimals"));
            driver.Answer("2 decimals");
            // In 2 decimals, the price label must read INR 10.00.
            driver.WaitFor(() => driver.Texts().Contains("INR 10.00") ? "" : null, "the price in 2 decimals");
            Expect(driver, "Select", () => driver.Tap("All"));
            driver.Answer("Sell");
            // Showing only sells must hide the 60.00 bid while the ask at 11 stays.
            driver.WaitFor(() => driver.Texts().Contains("60.00") ? null : "", "the buy book hidden");
            Assert.Contains(driver.Texts(), t => t.StartsWith("11.00"));

            Expect(driver, "Order has been cancelled!", () => driver.Tap("✗"));
            // Cancelling the bid frees what is still held. The buyer has paid 400.4 for the fill,
            // so 99599.6 is left with nothing pending.
            Until(driver, () => Balance(buyer, CoinType.INR).Available == 99599.6m && Balance(buyer, CoinType.INR).Pending == 0, "the rest of the INR back");
        }

        [Fact]
        public void DashboardChecksTheOrderBeforeSendingIt()
        {
            FreshMarket();
            var driver = AccountTests.LogIn(Trader(500, 500));
            AccountTests.WaitHome(driver);
            driver.WaitText("INR 9.9600");
            void Check(string side, string price, string amount, string toast)
            {
                driver.Type("Price(INR)", price);
                driver.Type("Amount(BTK)", amount);
                Expect(driver, toast, () => driver.Tap(side));
            }
            Check("Buy", "10", "", "Oops! Check the amount you've entered!");
            // 5 is about half of the shown 9.96 and is refused as too low a bid. On the sell side,
            // 9 is about 10% below it and is refused as well.
            Check("Buy", "5", "10", "You cannot make a bid lower than 25% of the current price!");
            // 100 BTK at 10 would cost 1000 INR against the 500 held.
            Check("Buy", "10", "100", "Unable to create order, not enough balance");
            driver.Tap("Sell");
            Check("Sell", "0", "10", "Oops! Check the price you've entered!");
            Check("Sell", "9", "10", "You cannot make a bid lower than 5% of the current price");
            // 1500 BTK goes over the daily sell limit. 800 passes that check and fails only on the
            // 500 BTK held.
            Check("Sell", "10", "1500", "Daily Bitkin sell limit exceeded!");
            Check("Sell", "10", "800", "Unable to create order, not enough balance");
            // A lone '.' in Total, followed by a new price, must not add to Host.Errors. The empty
            // Host.Run comes before Host.Errors is read.
            driver.Type("Total(INR)", ".");
            driver.Type("Price(INR)", "11");
            Host.Run(() => { });
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void DashboardOrderBookFollowsTheChosenSide()
        {
            FreshMarket();
            var buyer = Trader(1000, 0);
            var driver = AccountTests.LogIn(Trader(0, 0));
            var dashboard = AccountTests.WaitHome(driver);
            driver.WaitText("INR 9.9600");
            Expect(driver, "Select", () => driver.Tap("All"));
            // Cancelling the side picker must leave the book on All.
            driver.Answer("Cancel");
            Assert.Contains("All", driver.Texts());
            Expect(driver, "Select", () => driver.Tap("All"));
            driver.Answer("Buy");
            // After Buy is chosen and the dashboard is reopened, a new bid at 8.5 from another
            // trader must show in the book.
            Reopen(driver, dashboard);
            Joined(driver, "Bitkin_INR");
            Place(buyer, Api.OrderSide.Buy, 8.5m, 2);
            driver.WaitText("8.5000");
        }

        [Fact]
        public void DashboardComesBackAfterAnOfflineReload()
        {
            FreshMarket();
            var buyer = Trader(1000, 0);
            var seller = Trader(0, 100);
            // This bid of 1 at 9 rests on the book, so the later sell of 1 at 9 fills it and moves
            // the price to 9.
            Place(buyer, Api.OrderSide.Buy, 9, 1);
            var driver = AccountTests.LogIn(Trader(0, 0));
            var dashboard = AccountTests.WaitHome(driver);
            driver.WaitText("INR 9.9600");
            Joined(driver, "Bitkin_INR");
            // The current connection id is kept so the test can later check that this connection
            // closes once the dashboard connects again.
            var first = ElvaTor.Views.Home.Dashboard.CoinRateHubConnection.ConnectionId;
            CrossConnectivity.NetworkOn = false;
            // Reopening while offline must show the connection toast. Once the network is back,
            // the dashboard has to join the group again.
            Expect(driver, "Unable to connect, please check your internet connection", () => Reopen(driver, dashboard));
            CrossConnectivity.NetworkOn = true;
            Joined(driver, "Bitkin_INR");
            Place(seller, Api.OrderSide.Sell, 9, 1);
            Thread.Sleep(500); // the fill's new rate reaches a dashboard that holds no prices
            Reopen(driver, dashboard);
            // The reopened dashboard must show the price 9.0000 from the fill.
            driver.WaitText("INR 9.0000");
            Until(driver, () => !CoinRateHub.Connections.Contains(first), "the first hub connection closed");
            Assert.Empty(Host.Errors);
            AppFixture.RefreshOffline(driver);
        }

        [Fact]
        public void DashboardPlacesAMarketOrder()
        {
            FreshMarket();
            var buyer = Trader(10000, 0);
            var seller = Trader(0, 500);
            // The only ask is 50 BTK at 10, so the market buy of 20 fills against it.
            var sell = Place(seller, Api.OrderSide.Sell, 10, 50);
            var driver = AccountTests.LogIn(buyer);
            AccountTests.WaitHome(driver);
            driver.WaitText("INR 9.9600");
            Expect(driver, "Select", () => driver.Tap("Limit order"));
            driver.Answer("Market");
            driver.WaitText("Market");
            driver.Type("Amount(BTK)", "20");
            Expect(driver, "Order has been created!", () => driver.Tap("Buy"));
            // 20 BTK at 10 costs 200 plus 0.2, so the buyer's 10000 drops to 9799.8 and the ask
            // keeps 30 BTK.
            Until(driver, () => Balance(buyer, CoinType.Bitkin).Available == 20 && Balance(buyer, CoinType.INR).Available == 9799.8m, "20 BTK bought at 10");
            Assert.Equal(30, Stored(sell).Coins);
            lock (Store.Current)
            {
                // The buyer's market order is stored with the price it filled at, 10.
                Assert.Equal(10m, Store.Current.Orders.Single(o => o.UserId == buyer.Id).Price);
            }
        }

        [Fact]
        public async Task CrossingOrdersMatchAtTheRestingPrice()
        {
            FreshMarket();
            var buyer = Trader(1000, 0);
            var seller = Trader(0, 100);
            var sell = Place(seller, Api.OrderSide.Sell, 10, 10);
            // The buy at 11 crosses the ask at 10 and fills 4 at the ask's price of 10, not at 11.
            // The buyer pays 40 plus 0.04, leaving 959.96. The seller gets 40 less 0.04, which is
            // 39.96, and 6 BTK of the ask stay held.
            var first = Place(buyer, Api.OrderSide.Buy, 11, 4);
            Assert.Equal((OrderStatus.Closed, OrderStatus.Open, 6m, 4m), (Stored(first).Status, Stored(sell).Status, Stored(sell).Coins, Stored(sell).FilledCoins));
            Assert.Equal((4m, 959.96m, 0m, 39.96m, 6m), (Balance(buyer, CoinType.Bitkin).Available, Balance(buyer, CoinType.INR).Available, Balance(buyer, CoinType.INR).Pending, Balance(seller, CoinType.INR).Available, Balance(seller, CoinType.Bitkin).Pending));
            lock (Store.Current)
            {
                // The pair rate now stands at the trade price of 10.
                Assert.Equal(10m, Math.Round(Store.Current.PairRate(CoinType.Bitkin, CoinType.INR, DateTime.Now), 8));
            }

            // The buy of 10 at 10 takes the remaining 6 BTK and closes the ask, then rests with 4
            // left. 60.06 more is paid, leaving 859.86, and 40.04 is held for the rest.
            var second = Place(buyer, Api.OrderSide.Buy, 10, 10);
            Assert.Equal((OrderStatus.Closed, OrderStatus.Open, 4m, 6m), (Stored(sell).Status, Stored(second).Status, Stored(second).Coins, Stored(second).FilledCoins));
            Assert.Equal((859.86m, 40.04m), (Balance(buyer, CoinType.INR).Available, Balance(buyer, CoinType.INR).Pending));

            var token = Token(buyer);
            // Cancelling returns the 40.04 held, for 899.9 in all. A second cancel of the same
            // order gives false.
            Assert.True(await Exchange().CancelOrderAsync(buyer.Id, second, token));
            Assert.False(await Exchange().CancelOrderAsync(buyer.Id, second, token));
            Assert.Equal((899.9m, 0m, OrderStatus.Cancelled), (Balance(buyer, CoinType.INR).Available, Balance(buyer, CoinType.INR).Pending, Stored(second).Status));

            // Each of these three orders is refused with an empty id: a market sell with no bid
            // left, a buy worth 10000 INR against 899.9, and an order on the Bitkin/Bitcoin pair.
            Assert.Equal("", Place(seller, Api.OrderSide.Sell, 10, 1, Api.OrderType.Market));
            Assert.Equal("", Place(buyer, Api.OrderSide.Buy, 10, 1000));
            Assert.Equal("", Place(seller, Api.OrderSide.Sell, 10, 1, target: Api.CoinType.Bitkin, reference: Api.CoinType.Bitcoin));
            // This seller has sold 10 BTK here, 4 and then 6. Its sell limit must come back as
            // 990.
            Assert.Equal(990m, await Exchange().GetUserSellOrderLimitAsync(seller.Id, Token(seller)));
            // An unknown token makes the cancel request fail with an HTTP error.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => Exchange().CancelOrderAsync(buyer.Id, second, "expired"));
        }

        static void TapChart(Driver driver)
        {
            // Fires the tap on the single "chart" image of the current page, on the Host side.
            Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<Image>().Single(i => (i.Source as FileImageSource)?.File == "chart")
                .GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(null));
        }

        /// <summary>
        /// Checks the chart page's WebView address for the pair query and waits until the Loading
        /// dialog has closed. It then checks the pair title, built from the query part before
        /// '&amp;' with '_' turned to '/', and that the last text is a timestamp followed by the
        /// expected rate. Finally it goes back home.
        /// </summary>
        static void ExpectChart(Driver driver, string query, string rate)
        {
            var page = driver.WaitPage(p => p.GetType().Name == "ChartDetailsWebView", "the chart");
            var url = Host.Run(() => ((UrlWebViewSource)((WebView)((ContentPage)page).Content).Source).Url);
            Assert.Equal(AppFixture.ServerAddress + "/home/ChartDetails?curr=" + query, url);
            driver.WaitFor(() => Host.Log.LastOrDefault(d => d.Kind == "loading" && d.Title == "Loading" && !d.IsOpen), "the chart loaded");
            driver.WaitText(query.Split('&')[0].Replace('_', '/'));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d " + rate + "$", driver.Texts().Last());
            driver.Back();
            AccountTests.WaitHome(driver);
        }

        [Fact]
        public void PairChoiceOpensTheDashboardOnABinancePair()
        {
            FreshMarket();
            lock (Store.Current)
            {
                // Puts a Bitcoin rate from two days back at the start of the history, before the
                // BTC/USDT pair is opened.
                Store.Current.RateHistory.Insert(0, new CoinRate { Coin = CoinType.Bitcoin, Rate = 60000, Time = DateTime.Now.AddDays(-2) });
            }
            var seller = Trader(0, 0);
            // Gives the seller 1 BTC so its BTC/USDT ask can be placed later.
            Balance(seller, CoinType.Bitcoin).Available = 1;
            var driver = AccountTests.LogIn(Trader(0, 0));
            AccountTests.WaitHome(driver);
            driver.WaitText("INR 9.9600");
            TapChart(driver);
            ExpectChart(driver, "BTK_INR", "9.96");

            CrossConnectivity.NetworkOn = false;
            // Offline, tapping the pair must show the connection toast, yet the pair list still
            // opens.
            Expect(driver, "Unable to connect, please check internet connection", () => driver.Tap("⇋ BTK/INR"));
            driver.WaitPage(p => p is ElvaTor.Views.Home.SelectCoinExchangeType, "pairs");
            CrossConnectivity.NetworkOn = true;
            driver.Tap("Wallet");
            driver.Tap("Balance");
            driver.WaitPage("Balance");
            // With the network back on, going to Balance and back must return to the pair list
            // with its pairs loaded, such as USDT/INR.
            driver.Back();
            driver.WaitText("USDT/INR");
            // The lowercase search btc/usdt must find BTC/USDT and hide BTK/INR.
            driver.Type("Search eg. BTK/USDT", "btc/usdt");
            driver.WaitText("64250.00000000");
            Assert.DoesNotContain("BTK/INR", driver.Texts());
            driver.Tap("BTC/USDT");
            driver.WaitText("⇋ BTC/USDT");
            driver.WaitText("USDT 64250.00");
            driver.WaitText("+7.08%");
            // A BTC ask at 65000 must appear in this pair's book.
            Place(seller, Api.OrderSide.Sell, 65000, 0.5m, target: Api.CoinType.Bitcoin, reference: Api.CoinType.USDT);
            driver.WaitText("65000.00");
            TapChart(driver);
            // The chart query for this pair carries source=1, unlike BTK_INR.
            ExpectChart(driver, "BTC_USDT&source=1", "64250");
        }

        [Fact]
        public void MarketsListTheUsdtPairsAndANewVersionIsOffered()
        {
            var driver = AccountTests.LogIn(Trader(0, 0));
            var dashboard = AccountTests.WaitHome(driver);
            // A store version of 9.0 must bring up the new-version dialog when Markets is left.
            // StoreOpened is read first so the test can see it go up after Ok.
            CrossLatestVersion.StoreVersion = "9.0";
            var opened = CrossLatestVersion.StoreOpened;
            Host.Run(() => dashboard.ToolbarItems[0].Activate());
            driver.WaitPage(p => p is ElvaTor.Views.Home.Markets, "markets");
            driver.WaitText("Bitcoin (BTC)");
            // Markets must list exactly these two coins with a bracketed symbol, Bitkin first.
            Assert.Equal(new[] { "Bitkin (BTK)", "Bitcoin (BTC)" }, driver.Texts().Where(t => t.Contains('(')));
            driver.Type("", "bitc");
            driver.WaitFor(() => driver.Texts().Contains("Bitkin (BTK)") ? null : "", "Bitkin filtered out");
            Assert.Contains("Bitcoin (BTC)", driver.Texts());
            driver.Back();
            driver.WaitDialog("New Version");
            driver.Answer("Ok");
            driver.WaitFor(() => CrossLatestVersion.StoreOpened > opened ? "" : null, "the store");
            // Clearing StoreVersion keeps the dialog away from later tests.
            CrossLatestVersion.StoreVersion = null;
        }

        static List<decimal> Prices(Driver driver)
        {
            // Reads the Price of each order row in the current page's single ListView, in list
            // order.
            return Host.Run(() => Host.Descendants(driver.CurrentPage).OfType<ListView>().Single().TemplatedItems.Select(c => ((Api.CoinOrder)c.BindingContext).Price).ToList());
        }

        [Fact]
        public void OrdersListsTheUsersOrdersWithFilterAndDetails()
        {
            FreshMarket();
            var buyer = Trader(1000, 0);
            var seller = Trader(0, 100);
            // The sell and buy of 5 at 10 close against each other, while the bids at 9 and 8 stay
            // open. By default only the closed order is listed.
            Place(seller, Api.OrderSide.Sell, 10, 5);
            Place(buyer, Api.OrderSide.Buy, 10, 5);
            Place(buyer, Api.OrderSide.Buy, 9, 2);
            Place(buyer, Api.OrderSide.Buy, 8, 3);
            var driver = AccountTests.LogIn(buyer);
            AccountTests.WaitHome(driver);
            driver.Tap("Orders");
            driver.Tap("View Orders");
            driver.WaitPage("My Orders");
            driver.WaitText("Closed");
            Assert.DoesNotContain("Open", driver.Texts());

            driver.Tap("Closed");
            driver.WaitPage("Orders details");
            // The closed buy: 5 BTK at 10, a fee of 0.05 and a total of 50.05, which is 50 plus
            // 0.1%.
            foreach (var text in new[] { "5.00000000", "0.05000000", "50.05000000", "10.00000000", "Limit", "Buy", "Closed" })
            {
                driver.WaitText(text);
            }
            driver.Back();
            driver.WaitPage("My Orders");

            // Opening the filter while the server is unreachable must show the load error toast.
            AppFixture.Unreachable(() => Expect(driver, "Unable to load filter options, please try again", () => driver.Tap("Filter")));
            driver.Pick("Closed", "Open");
            driver.Tap("Save Changes");
            driver.WaitText("Open");
            Assert.DoesNotContain("Closed", driver.Texts());
            driver.WaitFor(() => Prices(driver).Count == 2 ? "" : null, "the two open orders");
            // The open orders come lowest price first: 8, then 9.
            Assert.Equal(new[] { 8m, 9m }, Prices(driver));
            driver.Tap("Filter");
            driver.Tap("Reset");
            driver.Tap("Save Changes");
            driver.WaitText("Closed");
            // Opening the filter and saving it at once, in one Host step, must keep the closed
            // orders listed.
            Host.Run(() =>
            {
                driver.CurrentPage.ToolbarItems.Single(t => t.Text == "Filter").Activate();
                Host.Descendants(Host.Popups.Last()).OfType<Button>().Single(b => b.Text == "Save Changes").SendClicked();
            });
            driver.WaitPage("My Orders");
            driver.WaitText("Closed");
            AppFixture.RefreshOffline(driver);
        }
    }
}
