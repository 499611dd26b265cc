// Stand-in for an Android device: starts the servers' stand-in, launches MainActivity, prints each page and dialog, and takes the user's commands.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTor.Phone
{
    public static class Program
    {
        const string Help = "commands: tap <text> | type <placeholder>=<text> | type =<text> (field without placeholder) | <command> <text> @ <row text> (inside that list row) | pick <picker title or current item>=<item> | toggle <label> | answer <button> | scan <text> | refresh | network on|off | back | show | quit";

        public static async Task Main()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ELVATOR_SERVER")))
            {
                // A real device reaches the app's configured servers. Here, when ELVATOR_SERVER is
                // unset, a local server is started and its address is put into ELVATOR_SERVER
                // before the app launches.
                Environment.SetEnvironmentVariable("ELVATOR_SERVER", await ElvaTor.Server.ServerHost.StartAsync());
            }
            Console.WriteLine("server: " + Environment.GetEnvironmentVariable("ELVATOR_SERVER"));
            Host.PageShown += page => Console.WriteLine(Driver.Describe(page));
            Host.DialogShown += dialog => Console.WriteLine(Driver.Describe(dialog));
            var driver = Driver.Launch();
            Console.WriteLine(Help);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Execute(driver, line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }
        }

        static void Execute(Driver driver, string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            var pair = argument.Split(new[] { '=' }, 2);
            switch (command)
            {
                case "":
                    break;
                case "tap":
                    driver.Tap(argument);
                    break;
                case "type":
                    driver.Type(pair[0], pair.Length > 1 ? pair[1] : "");
                    break;
                case "pick":
                    driver.Pick(pair[0], pair.Length > 1 ? pair[1] : "");
                    break;
                case "toggle":
                    driver.Toggle(argument);
                    break;
                case "answer":
                    driver.Answer(argument);
                    break;
                case "scan":
                    driver.Scan(argument);
                    break;
                case "refresh":
                    driver.Refresh();
                    break;
                case "network":
                    Plugin.Connectivity.CrossConnectivity.NetworkOn = argument != "off";
                    break;
                case "back":
                    driver.Back();
                    break;
                case "show":
                    Console.WriteLine(Host.Run(() => Driver.Describe(Host.CurrentPage)));
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }
}
