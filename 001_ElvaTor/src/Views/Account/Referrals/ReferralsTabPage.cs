/*
 * Builds a tabbed page showing the Referrals and ReferenceUsers tabs, plus a primary "Add" toolbar
 * item that pushes a new AddReferral page.
 */
namespace ElvaTor.Views.Account.Referrals
{
    using Xamarin.Forms;

    public class ReferralsTabPage : TabbedPage
    {
        public ReferralsTabPage()
        {
            Title = "Referral";
            Children.Add(new Referrals());
            Children.Add(new ReferenceUsers());

            var add = new ToolbarItem
            {
                Text = "Add",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async () =>
                {
                    // PushAsync only works if this tabbed page is hosted inside a NavigationPage.
                    await Navigation.PushAsync(new AddReferral(null));
                }),
            };

            ToolbarItems.Add(add);
        }
    }
}
