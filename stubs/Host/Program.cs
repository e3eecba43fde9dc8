// Stand-in for the part of the phone that hosts the app: it starts the App, navigates its frame and
// passes on touches and the back key, here as commands typed one a line, pumping the UI queue
// between them.
namespace Host
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Microsoft.Phone;
    using Microsoft.Phone.Controls;
    using OddtCom;

    /// <summary>
    /// A console host drives the app in place of the phone. Main builds the App and reads one
    /// command a line until input ends or the line starts with "quit", and hands the first word and
    /// the rest of the line to Run. It prints an exception's message and keeps going, and after
    /// each command pumps the UI dispatcher with a zero span. Run acts on the frame's current page:
    /// go navigates, tap calls Tap on the element found by name, back presses the back key, wait
    /// pumps for the given seconds, device changes the device through SetDevice, and show prints
    /// the state.
    /// </summary>
    public static class Program
    {
        private static LedKeypad.App app;

        public static void Main()
        {
            app = new LedKeypad.App();
            Console.WriteLine("device status 0x{0:X8}; commands: go URI, tap NAME, back, wait SECONDS, device ..., show, quit", app.Resources["OddtComStatus"]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                try
                {
                    Run(words, line.Trim().Substring(words[0].Length).Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                app.RootFrame.Dispatcher.Pump(TimeSpan.Zero);
            }
        }

        private static void Run(string[] words, string rest)
        {
            PhoneApplicationPage page = app.RootFrame.Content;
            switch (words[0])
            {
                case "go":
                    app.RootFrame.Navigate(new Uri(rest, UriKind.Relative));
                    break;
                case "tap":
                    var element = page?.FindName(rest) as UIElement;
                    if (element == null)
                    {
                        Console.WriteLine("no element named '" + rest + "' on this page");
                        return;
                    }
                    element.Tap();
                    break;
                case "back":
                    if (page == null)
                    {
                        Console.WriteLine("the app has ended");
                        return;
                    }
                    app.RootFrame.PressBackKey();
                    Console.WriteLine(app.RootFrame.Content == null ? "the app has ended" : "back at " + app.RootFrame.CurrentSource);
                    break;
                case "wait":
                    app.RootFrame.Dispatcher.Pump(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "device":
                    SetDevice(words);
                    break;
                case "show":
                    Show(page);
                    break;
                default:
                    Console.WriteLine("unknown command '" + words[0] + "'");
                    break;
            }
        }

        private static Device Device
        {
            // The App stores the transparent proxy, so GetRealProxy gives back the Device itself,
            // whose state the host then sets directly without the page's interfaces.
            get { return (Device)RemotingServices.GetRealProxy(app.Resources["OddtCom"]); }
        }

        /// <summary>device max N | min N | remove max|min | mode on|off | level EXPOWER BATTERY | als N</summary>
        private static void SetDevice(string[] words)
        {
            if (app.Resources["OddtCom"] == null)
            {
                Console.WriteLine("the device is not registered");
                return;
            }
            string what = words.Length > 1 ? words[1] : string.Empty;
            if ((what == "max" || what == "min") && words.Length > 2)
            {
                Device.Registry[what == "max" ? Device.MaxBrightnessEntry : Device.MinBrightnessEntry] = uint.Parse(words[2]);
            }
            else if (what == "remove" && words.Length > 2)
            {
                Device.Registry.Remove(words[2] == "max" ? Device.MaxBrightnessEntry : Device.MinBrightnessEntry);
            }
            else if (what == "mode" && words.Length > 2)
            {
                Device.AlsCompensationMode = words[2] == "on";
            }
            else if (what == "level" && words.Length > 3)
            {
                Device.SetCurrentLevel(int.Parse(words[2]), true, int.Parse(words[3]), true);
            }
            else if (what == "als" && words.Length > 2)
            {
                Device.AlsReading = uint.Parse(words[2]);
            }
            else
            {
                Console.WriteLine("device: max N | min N | remove max|min | mode on|off | level EXPOWER BATTERY | als N");
            }
        }

        private static void Show(PhoneApplicationPage page)
        {
            Console.WriteLine("page: " + (app.RootFrame.CurrentSource?.OriginalString ?? "none, the app has ended"));
            Console.WriteLine("back stack: " + string.Join(" | ", app.RootFrame.BackStack.Select(uri => uri.OriginalString)));
            foreach (FieldInfo field in page?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) ?? new FieldInfo[0])
            {
                if (field.GetValue(page) is FrameworkElement element)
                {
                    string text = (element as TextBlock)?.Text ?? (element as TextBox)?.Text ?? (element as Button)?.Content?.ToString();
                    string details = element is ToggleSwitch toggle ? " checked=" + toggle.IsChecked : element is Rectangle rectangle ? " fill=" + ((rectangle.Fill as SolidColorBrush)?.Color.ToString() ?? "none") : string.Empty;
                    Console.WriteLine("  {0} {1} {2}{3}{4}{5}", field.Name, element.GetType().Name, element.Visibility, element.IsEnabled ? string.Empty : " disabled", text == null ? string.Empty : " text=\"" + text + "\"", details);
                }
            }
            if (app.Resources["OddtCom"] != null)
            {
                Device d = Device;
                Console.WriteLine("device: compensation={0} expower={1}/{2} battery={3}/{4} led={5} sensor={6} als={7} max={8} min={9}", d.AlsCompensationMode ? "on" : "off", d.ExPowerBrightness, d.ExPowerEnabled ? "on" : "off", d.BatteryBrightness, d.BatteryEnabled ? "on" : "off", d.LedKeyLevel, d.SensorOpen ? "open" : "closed", d.AlsReading, Limit(Device.MaxBrightnessEntry), Limit(Device.MinBrightnessEntry));
            }
            VideoCamera camera = (page?.FindName("vCam") as CameraVisualizer)?.Source;
            Console.WriteLine("camera: lamp={0} recording={1}", camera?.LampEnabled == true ? "on" : "off", camera?.IsRecording == true ? "yes" : "no");
            string[] files = Directory.Exists(IsolatedStore.Folder) ? Directory.GetFiles(IsolatedStore.Folder).Select(Path.GetFileName).ToArray() : new string[0];
            Console.WriteLine("isolated store: " + (files.Length == 0 ? "empty" : string.Join(" ", files)));
            Console.WriteLine("nTestResults={0} TestSequenceBack={1}", CareTestSequence.ProdTestData.nTestResults, app.Resources["TestSequenceBack"] ?? "none");
        }

        private static string Limit(string entry)
        {
            return Device.Registry.TryGetValue(entry, out uint value) ? value.ToString() : "none";
        }
    }
}
