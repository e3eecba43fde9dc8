/*
 * Drives the LightsTest page in-process through the application's frame: each test navigates, taps
 * controls or pumps the UI dispatcher so timers fire, then checks both the page's controls and the
 * simulated device behind the "OddtCom" resource. Tests run one at a time (the assembly attribute
 * below) because they share process-wide state: the static UI dispatcher, the isolated-store
 * folder, Console.Out, the static ProdTestData counter and the COM assembly file that one test
 * moves aside.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Media;
using CareTestSequence;
using Microsoft.Phone;
using OddtCom;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LedKeypad.Tests
{
    public class PageTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own App
        /// and its own device state.
        /// </summary>
        private readonly App app = new App();

        private Device Device
        {
            // The resource holds a remoting proxy; its real proxy is the Device object itself,
            // which lets tests set and read device state directly instead of going through the
            // page.
            get { return (Device)RemotingServices.GetRealProxy(app.Resources["OddtCom"]); }
        }

        /// <summary>
        /// Returns null when the target is another page, such as the pass/fail page; tests that
        /// navigate there only to fill the back stack ignore the result.
        /// </summary>
        private LightsTest Go(string uri = "/LightsTest.xaml")
        {
            app.RootFrame.Navigate(new Uri(uri, UriKind.Relative));
            return app.RootFrame.Content as LightsTest;
        }

        /// <summary>
        /// Runs queued work and due timer ticks on the test thread for the given time, and on past
        /// it while work is still queued.
        /// </summary>
        private static void Pump(LightsTest page, double seconds)
        {
            page.Dispatcher.Pump(TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void NavigatingToThePageBuildsItFromItsXaml()
        {
            LightsTest page = Go();

            Assert.Equal("LED KEYPAD", page.ApplicationTitle.Text);
            Assert.Equal("Keypad LED", page.LEDButton.Header);
            Assert.NotNull(page.vCam);
            Assert.Equal(Visibility.Collapsed, page.screenTest.Visibility);
            Assert.Equal(Visibility.Collapsed, page.doneButton.Visibility);
        }

        [Fact]
        public void ArrivalShowsTheDeviceStateAndOpensTheSensor()
        {
            // Argument order as the asserts here show: external-power level, a flag, battery
            // level, battery enabled. With compensation on, the switch is shown unchecked and the
            // steppers stay disabled.
            Device.SetCurrentLevel(30, true, 20, false);
            Device.AlsCompensationMode = true;

            LightsTest page = Go();

            Assert.True(page.Backlight_control.IsEnabled);
            Assert.False(page.Backlight_control.IsChecked);
            Assert.False(page.DecreaseB.IsEnabled);
            Assert.False(page.IncreaseB.IsEnabled);
            Assert.Equal("30", page.BLIntesity.Text);
            Assert.False(page.LEDButton.IsChecked);
            Assert.False(page.doneButton.IsEnabled);
            Assert.Equal(Visibility.Collapsed, page.BacklightControl.Visibility);
            Assert.True(Device.SensorOpen);
            Assert.True(Device.AlsCompensationMode);

            // Leaving and coming back runs arrival again, so the page picks up the changed state:
            // compensation now off checks the switch, and the shown level becomes 80 while the
            // stored levels stay untouched.
            Go("/CareTestSequence;component/PassFailPage.xaml?id=next");
            Device.AlsCompensationMode = false;
            Device.SetCurrentLevel(80, true, 60, true);
            app.RootFrame.GoBack();

            Assert.True(page.Backlight_control.IsChecked);
            Assert.Equal("80", page.BLIntesity.Text);
            Assert.Equal(80, Device.ExPowerBrightness);
            Assert.Equal(60, Device.BatteryBrightness);
        }

        [Fact]
        public void BacklightSwitchTogglesCompensationAndTheSteppers()
        {
            Device.SetCurrentLevel(30, true, 20, false);
            Device.AlsCompensationMode = true;
            LightsTest page = Go();
            // The sensor reading of 80 must not leak into the stored levels when compensation is
            // switched off; they stay at 30 and 20.
            Device.AlsReading = 80;

            page.Backlight_control.Tap();

            Assert.False(Device.AlsCompensationMode);
            Assert.Equal(30, Device.ExPowerBrightness);
            Assert.Equal(20, Device.BatteryBrightness);
            Assert.False(Device.BatteryEnabled);
            Assert.True(page.IncreaseB.IsEnabled);
            Assert.True(page.DecreaseB.IsEnabled);

            page.Backlight_control.Tap();

            Assert.True(Device.AlsCompensationMode);
            Assert.False(page.IncreaseB.IsEnabled);
            Assert.False(page.DecreaseB.IsEnabled);
        }

        [Fact]
        public void IntensityStepsStopAtTheRegistryLimits()
        {
            // With limits 58..60 and a start of 59: one step up gives 60, a second is clamped at
            // 60, and three steps down go 60, 59, 58, then stay at 58.
            Device.Registry[Device.MaxBrightnessEntry] = 60;
            Device.Registry[Device.MinBrightnessEntry] = 58;
            Device.SetCurrentLevel(59, true, 59, false);
            LightsTest page = Go();

            page.IncreaseB.Tap();
            Assert.Equal("60", page.BLIntesity.Text);
            // A step writes the battery level and enables battery brightness, not only the
            // external-power level.
            Assert.Equal(60, Device.BatteryBrightness);
            Assert.True(Device.BatteryEnabled);
            page.IncreaseB.Tap();
            Assert.Equal(60, Device.ExPowerBrightness);

            page.DecreaseB.Tap();
            page.DecreaseB.Tap();
            page.DecreaseB.Tap();
            Assert.Equal("58", page.BLIntesity.Text);
            Assert.Equal(58, Device.ExPowerBrightness);
        }

        [Fact]
        public void AlsPollShowsTheReadingAndTheDriversLevel()
        {
            Device.AlsCompensationMode = true;
            LightsTest page = Go();
            Device.AlsReading = 70;

            // Slightly over a second leaves room for at least one poll tick.
            Pump(page, 1.2);
            Assert.Equal("70", page.ALSValue.Text);
            Assert.Equal("70", page.BLIntesity.Text);

            // After the device is closed, a further poll leaves the last shown reading in place.
            Device.Close();
            Pump(page, 1);
            Assert.Equal("70", page.ALSValue.Text);
        }

        [Fact]
        public void KeypadLedSwitchLightsTheKeysAndEnablesDone()
        {
            LightsTest page = Go();

            page.LEDButton.Tap();
            Assert.Equal(40, Device.LedKeyLevel);
            Assert.True(page.doneButton.IsEnabled);

            page.LEDButton.Tap();
            Assert.Equal(0, Device.LedKeyLevel);
        }

        /// <summary>
        /// Without the minimum-brightness entry only the backlight switch is disabled; the keypad
        /// switch still works and still enables Done.
        /// </summary>
        [Fact]
        public void WithoutTheDeviceOnlyTheBacklightSwitchIsDisabled()
        {
            Device.Registry.Remove(Device.MinBrightnessEntry);
            LightsTest page = Go();
            Assert.False(page.Backlight_control.IsEnabled);
            page.LEDButton.Tap();
            Assert.True(page.doneButton.IsEnabled);

            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LightsTest.ComAssemblyName);
            // With the COM assembly missing, a new App records a nonzero status and no device; the
            // finally block puts the file back so later tests can create the device again.
            File.Move(dll, dll + ".away");
            try
            {
                var alone = new App();
                Assert.NotEqual(0u, (uint)alone.Resources["OddtComStatus"]);
                Assert.Null(alone.Resources["OddtCom"]);
                alone.RootFrame.Navigate(new Uri("/LightsTest.xaml", UriKind.Relative));
                Assert.False(((LightsTest)alone.RootFrame.Content).Backlight_control.IsEnabled);
            }
            finally
            {
                File.Move(dll + ".away", dll);
            }
        }

        [Fact]
        public void FlashSwitchRecordsWithTheLampAndTurnsItselfOff()
        {
            LightsTest page = Go();

            page.FlashButton.Tap();
            Assert.True(page.doneButton.IsEnabled);
            // Half a second lets the queued start of recording run, and the recording writes a
            // file into the isolated store.
            Pump(page, 0.5);
            VideoCamera camera = page.vCam.Source;
            Assert.True(camera.LampEnabled);
            Assert.True(camera.IsRecording);
            Assert.False(page.FlashButton.IsEnabled);
            Assert.NotEmpty(Directory.GetFiles(IsolatedStore.Folder));

            // 5.2 more seconds pass the point where the flash stops itself: the lamp goes off, the
            // switch unchecks and re-enables, and the recording file is deleted.
            Pump(page, 5.2);
            Assert.False(camera.IsRecording);
            Assert.False(camera.LampEnabled);
            Assert.False(page.FlashButton.IsChecked);
            Assert.True(page.FlashButton.IsEnabled);
            Assert.Empty(Directory.GetFiles(IsolatedStore.Folder));

            page.FlashButton.Tap();
            Pump(page, 0.5);
            // The camera is read again after the second start, so the asserts refer to the one in
            // use then; unchecking in code, not by a tap, must also stop it and delete the file.
            camera = page.vCam.Source;
            page.FlashButton.IsChecked = false;
            Assert.False(camera.IsRecording);
            Assert.Empty(Directory.GetFiles(IsolatedStore.Folder));
        }

        [Fact]
        public void ColourButtonsCoverThePageUntilATap()
        {
            LightsTest page = Go();
            var buttons = new[] { page.buttonR, page.buttonG, page.buttonB, page.buttonW };
            // Color.ToString gives ARGB hex, so these are opaque red, green, blue and white.
            string[] colours = { "#FFFF0000", "#FF00FF00", "#FF0000FF", "#FFFFFFFF" };

            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Tap();
                Assert.Equal(Visibility.Visible, page.screenTest.Visibility);
                Assert.Equal(colours[i], ((SolidColorBrush)page.screenTest.Fill).Color.ToString());

                page.screenTest.Tap();
                Assert.Equal(Visibility.Collapsed, page.screenTest.Visibility);
            }
        }

        [Fact]
        public void DoneInASequenceShowsThePassFailPage()
        {
            // The context query turns this into a step of a test sequence, which shows Done; it
            // stays disabled until a light is tried.
            LightsTest page = Go("/LightsTest.xaml?context=CareTestSequence");
            Assert.Equal(Visibility.Visible, page.doneButton.Visibility);
            Assert.False(page.doneButton.IsEnabled);
            page.LEDButton.Tap();

            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Done reports the pass/fail page on the console; the writer is swapped to capture it
            // and restored in finally so a failed assert can't leave later tests writing into it.
            Console.SetOut(output);
            try
            {
                page.doneButton.Tap();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("pass/fail page for Keypad LED Test", output.ToString());
            Assert.IsType<PassFailPage>(app.RootFrame.Content);
            // CanGoBack shows the light test stayed on the back stack under the pass/fail page.
            Assert.True(app.RootFrame.CanGoBack);
        }

        [Fact]
        public void LeavingRestoresTheDeviceAndStopsTheFlash()
        {
            // A page ahead in the stack gives GoBack somewhere to go, so the page's leaving code
            // runs.
            Go("/CareTestSequence;component/PassFailPage.xaml?id=first");
            Device.SetCurrentLevel(30, true, 20, false);
            ProdTestData.nTestResults = 3;
            LightsTest page = Go();
            page.IncreaseB.Tap();
            page.LEDButton.Tap();
            page.FlashButton.Tap();
            Pump(page, 0.5);
            VideoCamera camera = page.vCam.Source;

            app.RootFrame.GoBack();

            // Leaving puts back the levels read on arrival (30 and 20, battery off) despite the
            // step up, turns the keys and sensor off, stops the flash and resets the result
            // counter from 3 to 0.
            Assert.False(Device.AlsCompensationMode);
            Assert.Equal(30, Device.ExPowerBrightness);
            Assert.Equal(20, Device.BatteryBrightness);
            Assert.False(Device.BatteryEnabled);
            Assert.Equal(0, Device.LedKeyLevel);
            Assert.False(Device.SensorOpen);
            Assert.False(camera.IsRecording);
            Assert.False(camera.LampEnabled);
            Assert.Empty(Directory.GetFiles(IsolatedStore.Folder));
            Assert.Equal(0, ProdTestData.nTestResults);
        }

        [Fact]
        public void BackKeyMarksTheSequenceBackAndGoesBack()
        {
            // The flag starts false so the assert shows the back key set it to true.
            app.Resources.Add("TestSequenceBack", false);
            Go("/CareTestSequence;component/PassFailPage.xaml?id=first");
            Go();

            app.RootFrame.PressBackKey();

            Assert.Equal(true, app.Resources["TestSequenceBack"]);
            Assert.IsType<PassFailPage>(app.RootFrame.Content);
        }
    }
}
