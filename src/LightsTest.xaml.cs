/*
 * Drives a hardware test page through one COM object kept in application resources, which the page
 * uses as a backlight interface, a registry interface and an ambient light sensor interface. On
 * arrival the page saves the current ALS compensation mode and backlight levels. If compensation
 * is on, it also polls the sensor once a second on the UI thread. The intensity buttons step the
 * level between limits read from the registry. The LED and flash switches light the keypad and the
 * camera lamp, and the colour buttons cover the page with a solid fill. Switching on the LED or
 * flash enables Done, which leads to a pass/fail page inside a test sequence, and leaving the page
 * restores the saved backlight state, turns the LED off, stops any recording and closes the
 * sensor.
 */
namespace LedKeypad
{
    using System;
    using System.Text;
    using System.IO.IsolatedStorage;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using System.Windows.Navigation;
    using System.Runtime.InteropServices;
    using CareTestSequence;
    using Microsoft.Phone;
    using System.ComponentModel;
    //****************************************************************
    // Backlight COM Interface
    //****************************************************************
    [ComImport]
    [Guid("2DF80FED-2429-4BD5-8FCE-E65DB2E08862")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBacklightInterface
    {
        /// <summary>
        /// Reports whether ambient light compensation is on; OnNavigatedTo uses it to set the
        /// switch and saves it so OnNavigatingFrom can restore it.
        /// </summary>
        void GetALSCompensationMode(out bool bAlsCompMode);
        /// <summary>
        /// Returns brightness and enable flag separately for external power and battery; the page
        /// keeps all four values so it can write them back unchanged.
        /// </summary>
        void GetCurrentLevel(
            out int dwBrightness_ExPower,
            out bool fEnable_ExPower,
            out int dwBrightness_Battery,
            out bool fEnable_Battery);
        void SetALSCompensationMode(bool bAlsCompMode);
        /// <summary>
        /// Writes all four values at once; UpdateLightIntensityDisplay passes the same value for
        /// both sources with both enabled.
        /// </summary>
        void SetCurrentLevel(
            int dwBrightness_ExPower,
            bool fEnable_ExPower,
            int dwBrightness_Battery,
            bool fEnable_Battery);
        /// <summary>
        /// This page passes 40 to light the keypad LEDs and 0 to turn them off.
        /// </summary>
        void SetLEDKeyLevel(int dwBrightness);
    }
    //****************************************************************
    // Common Registry COM Interface
    //****************************************************************
    [ComImport]
    [Guid("AC135540-71A4-494F-ADE5-5C2BF803E405")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRegistryInterface
    {
        void GetStringValue(string szRegistryEntry, StringBuilder szRegistryValue);
        void SetStringValue(string szRegistryEntry, string szRegistryValue);
        /// <summary>
        /// Takes a full key path with the value name as its last segment, in the form of the two
        /// brightness constants.
        /// </summary>
        void GetIntValue(string szRegistryEntry, out uint dwRegistryValue);
        void SetIntValue(string szRegistryEntry, uint dwRegistryValue);
    }
    //****************************************************************
    // Common ALS COM Interface
    //****************************************************************
    [ComImport]
    [Guid("6E37758B-6767-4182-870A-F4E00985432E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IAlsDiagInterface
    {
        /// <summary>
        /// Open is called once in InitializeCom and Close when the page is left; Read is only used
        /// between the two.
        /// </summary>
        void Open();
        void Close();
        void Read(out UInt32 alsValue);
    }

    public partial class LightsTest : PhoneApplicationPage
    {
        public const string ComGuid = "A7EC9AB4-254D-420d-A896-35CD093BC799";
        public const string ComAssemblyName = "OddtCom.dll";
        /// <summary>
        /// Read once per arrival into maxBrightness and minBrightness, which bound the intensity
        /// steps.
        /// </summary>
        private const string MaxBrightnessRegistryEntry = "HKEY_LOCAL_MACHINE\\Drivers\\BuiltIn\\Backlight\\MaxBrightness";
        private const string MinBrightnessRegistryEntry = "HKEY_LOCAL_MACHINE\\Drivers\\BuiltIn\\Backlight\\MinBrightness";
        private IBacklightInterface mBacklightObject;
        private IRegistryInterface mRegistryObject;
        private UInt32 maxBrightness = 0;
        private UInt32 minBrightness = 0;
        /// <summary>
        /// Backlight state captured on arrival: OnNavigatingFrom writes all of it back, and
        /// KeyPadToggle_Checked restores the levels from it. While the switch is off, the ALS timer
        /// refreshes the four level fields on each tick.
        /// </summary>
        private bool mALSCompensated;
        private bool mBatteryEnabled;
        private bool mExPowerEnabled;
        private int mBatteryIntensity;
        private int mExPowerIntensity;
        /// <summary>
        /// Level shown in BLIntesity and moved one step per button press; it starts from the
        /// external power level.
        /// </summary>
        private int intensityValue;
        /// <summary>
        /// Set by the LED and flash switches; HandleTaskCompletion turns it into the Done button's
        /// enabled state.
        /// </summary>
        private bool mTaskCompleted;
        /// <summary>
        /// Background thread that ends a flash recording after a fixed delay; it is aborted if the
        /// page is left while it still runs.
        /// </summary>
        private System.Threading.Thread waiter;
        /// <summary>
        /// Camera feeding the 1x1 visualizer. It and its Initialized handler are cleared when the
        /// waiter finishes.
        /// </summary>
        private VideoCamera cam;
        private EventHandler handler;
        private IAlsDiagInterface alsInterface;
        /// <summary>
        /// Last sensor reading; a failed read leaves it unchanged.
        /// </summary>
        private UInt32 alsValue;
        /// <summary>
        /// One-second sensor poll, created lazily and stopped and dropped in OnNavigatingFrom.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer alsTimer;
        public LightsTest()
        {
            InitializeComponent();
            // Hide the Done button unless using dll for CareTestSequence
            doneButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        //****************************************************************
        // Gets the COM interfaces and reads the brightness limits
        //****************************************************************
        private bool InitializeCom()
        {
            // Returns true only when the status resource is 0 and every cast, limit read and
            // sensor Open succeeds. A missing status entry unboxes null and throws, which is
            // caught and gives false. Fields assigned before a failure stay assigned.
            bool result = false;
            try
            {
                uint comStatus = (uint)Application.Current.Resources["OddtComStatus"];
                if (0 == comStatus)
                {
                    // All three interfaces are casts of the same resource object, so each cast
                    // queries that one COM object for a different interface.
                    mBacklightObject = (IBacklightInterface)Application.Current.Resources["OddtCom"];
                    maxBrightness = 0;
                    minBrightness = 0;
                    mRegistryObject = (IRegistryInterface)Application.Current.Resources["OddtCom"];
                    mRegistryObject.GetIntValue(MaxBrightnessRegistryEntry, out maxBrightness);
                    mRegistryObject.GetIntValue(MinBrightnessRegistryEntry, out minBrightness);
                    alsInterface = (IAlsDiagInterface)Application.Current.Resources["OddtCom"];
                    alsInterface.Open();
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private void KeyPadToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Turn ALS compensation off and restore the backlight level
            mBacklightObject.SetALSCompensationMode(false);
            // Writes the four saved levels back and enables manual stepping.
            mBacklightObject.SetCurrentLevel(mExPowerIntensity, mExPowerEnabled, mBatteryIntensity, mBatteryEnabled);
            DecreaseB.IsEnabled = true;
            IncreaseB.IsEnabled = true;
        }

        private void KeyPadToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turn ALS compensation on
            mBacklightObject.SetALSCompensationMode(true);
            // Stepping is disabled while compensation is on; if the ALS timer is running, it then
            // mirrors the level the driver picks into the display.
            DecreaseB.IsEnabled = false;
            IncreaseB.IsEnabled = false;
        }

        private void FlashToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Turning the flash on counts as completing the test and enables Done, even if the
            // camera later fails.
            mTaskCompleted = true;
            HandleTaskCompletion();

            try
            {
                // The lamp is lit only in cam_Initialized; an exception here turns the switch back
                // off.
                cam = new VideoCamera();
                handler = new EventHandler(cam_Initialized);
                cam.Initialized += handler;
                vCam.SetSource(cam);
            }
            catch (Exception)
            {
                FlashButton.IsChecked = false;
            }
        }

        void cam_Initialized(object sender, EventArgs e)
        {
            // UI changes go through Dispatcher.BeginInvoke, both in this handler and in the waiter
            // thread.
            bool success = false;
            
            Dispatcher.BeginInvoke(() =>
            {
                FlashButton.IsEnabled = false;
            });

            try
            {
                // The lamp is turned on before StartRecording. The two handlers attached next
                // delete the video and thumbnail files that the recording produces.
                cam.LampEnabled = true;

                cam.RecordingStopped += new EventHandler<ContentReadyEventArgs>(OnRecordingStopped);
                cam.ThumbnailSavedToDisk += new EventHandler<ContentReadyEventArgs>(OnThumbnailSavedToDisk);

                cam.StartRecording();
                success = true;
            }
            catch (Exception) { }

            // If any camera step threw, the switch is turned back off and no waiter starts.
            if (!success)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    FlashButton.IsChecked = false;
                });
                return;
            }

            // Runs the timed recording off the UI thread: the lamp stays lit for 4000 ms, then
            // StopRecording runs, then 1000 ms more pass, so the switch flips back about 5 seconds
            // after recording starts. The finally block resets and re-enables the switch and
            // clears cam and handler, even when a step throws or the thread is aborted.
            waiter = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        FlashButton.IsEnabled = false;
                    });

                    System.Threading.Thread.Sleep(4000);
                    cam.StopRecording();
                    System.Threading.Thread.Sleep(1000);

                }
                catch (Exception) { }
                finally
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        FlashButton.IsChecked = false;
                    });
                    Dispatcher.BeginInvoke(() =>
                    {
                        FlashButton.IsEnabled = true;
                    });

                    cam = null;
                    handler = null;
                }

            }));

            waiter.Name = "waiter";
            waiter.Start();
        }

        private void FlashPadToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reached when the user turns the switch off, and also when the waiter resets it
                // after its own StopRecording; the IsRecording check skips a second stop.
                if (cam != null && cam.IsRecording)
                {
                    cam.StopRecording();
                }
            }
            catch (Exception) { }
        }

        private void LEDPadToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Set Keypad LED Off
            try
            {
                // Any exception here is swallowed, including the one raised when COM setup failed
                // and the backlight object is null.
                mBacklightObject.SetLEDKeyLevel(0);
            }
            catch (Exception) { }

        }

        private void LEDToggle_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The test is marked complete before the LED call, so Done is enabled even if that
                // call fails.
                mTaskCompleted = true;
                HandleTaskCompletion();

                // Set Keypad LED On
                mBacklightObject.SetLEDKeyLevel(40);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// if this page was loaded from within this package, the context will be "Launch"
        /// if this page was loaded from CareTestSequence.dll, context will be "CareTestSequence"
        /// </summary>
        /// <returns></returns>
        private string GetRunContext()
        {
            // Empty when the query string has no context key; GetExitNavString compares the result
            // with CareTestSequence.
            string context = String.Empty;
            if (NavigationContext.QueryString.ContainsKey("context"))
            {
                context = NavigationContext.QueryString["context"];
            }
            return context;
        }

        private void HandleTaskCompletion()
        {
            // Only OnNavigatedTo clears the flag and only the LED and flash switches set it, so
            // Done stays enabled once either switch has been turned on.
            if (mTaskCompleted)
            {
                doneButton.IsEnabled = true;
            }
            else
            {
                doneButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Delete the video file when its saved to isolated storage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnRecordingStopped(object sender, ContentReadyEventArgs e)
        {
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            // Returns without deleting when no file exists at the reported path.
            if (!isolatedStorageFile.FileExists(e.RelativePath))
            {
                return;
            }

            isolatedStorageFile.DeleteFile(e.RelativePath);
        }

        /// <summary>
        /// Delete the thumbnail file when its saved to isolated storage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnThumbnailSavedToDisk(object sender, ContentReadyEventArgs e)
        {
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            // Same check as in OnRecordingStopped, applied to the thumbnail path.
            if (!isolatedStorageFile.FileExists(e.RelativePath))
            {
                return;
            }

            isolatedStorageFile.DeleteFile(e.RelativePath);
        }

        private string GetExitNavString()
        {
            string exitNavString = String.Empty;
            // Outside the sequence the string stays empty, and DoneButton_Click then only goes
            // back.
            if (GetRunContext() == "CareTestSequence")
            {
                exitNavString = "/CareTestSequence;component/PassFailPage.xaml?id=Keypad LED Test";
            }
            return exitNavString;
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Back navigation clears the sequence's test result before cleanup.
                ProdTestData.nTestResults = 0;
            }
            try
            {
                // Restores the mode and levels saved on arrival and switches the keypad LED off.
                // Without COM there is no backlight object, and the camera cleanup below still
                // runs. Any other exception skips the rest of this block, but the timer and sensor
                // cleanup below still run.
                mBacklightObject?.SetALSCompensationMode(mALSCompensated);
                mBacklightObject?.SetCurrentLevel(
                    mExPowerIntensity,
                    mExPowerEnabled,
                    mBatteryIntensity,
                    mBatteryEnabled);
                mBacklightObject?.SetLEDKeyLevel(0);

                if (handler != null)
                {
                    // Detaching Initialized keeps a late camera start from running cam_Initialized
                    // after the page is left.
                    cam.Initialized -= handler;
                    handler = null;
                }

                if (cam != null)
                {
                    if (cam.IsRecording == true)
                    {
                        cam.StopRecording();

                    }
                    vCam.SetSource(cam);

                }

                if (waiter != null && waiter.IsAlive)
                {
                    // Aborting runs the waiter's finally block, which resets the flash switch and
                    // clears cam and handler, so it comes after the camera is stopped.
                    waiter.Abort();
                }
            }
            catch (Exception) { }
            // The timer and sensor are released outside the try, so a failed backlight call cannot
            // skip them.
            if (alsTimer != null)
            {
                this.alsTimer.Stop();
                this.alsTimer = null;
            }

            if (alsInterface != null)
            {
                alsInterface.Close();
            }

            base.OnNavigatingFrom(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            Application.Current.Resources.Remove("TestSequenceBack");
            // Remove runs first so that Add does not meet an existing key; the resource ends up
            // holding true.
            Application.Current.Resources.Add("TestSequenceBack", true);
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Get Backlight and Keypad states.

            if (InitializeCom() == true)
            {
                mBacklightObject.GetALSCompensationMode(out mALSCompensated);
                // These saved levels are the ones OnNavigatingFrom restores. They are read before
                // the switch is set, because on a return to the page setting it raises Checked,
                // which writes them to the device.
                mBacklightObject.GetCurrentLevel(out mExPowerIntensity, out mExPowerEnabled, out mBatteryIntensity, out mBatteryEnabled);
                Backlight_control.IsEnabled = true;
                // The switch is on for manual control, so it shows the inverse of the compensation
                // mode.
                Backlight_control.IsChecked = !mALSCompensated;
                if (mALSCompensated == true)
                {
                    DecreaseB.IsEnabled = false;
                    IncreaseB.IsEnabled = false;
                    // Sensor polling starts only when compensation was on at arrival.
                    StartAlsTimer();
                }
                else
                {
                    DecreaseB.IsEnabled = true;
                    IncreaseB.IsEnabled = true;
                }
                intensityValue = mExPowerIntensity;
                BLIntesity.Text = intensityValue.ToString();
                // Resets the LED switch and the completion flag, so Done starts disabled on every
                // arrival.
                LEDButton.IsChecked = false;
                mTaskCompleted = false;
                HandleTaskCompletion();
            }
            else
            {
                // Without COM only the backlight switch is disabled; the LED toggle's calls fall
                // into its try blocks.
                Backlight_control.IsEnabled = false;
            }
            // The backlight panel, with its intensity, ALS readout and colour buttons, is
            // collapsed in every context.
            BacklightControl.Visibility = System.Windows.Visibility.Collapsed;
            // if this page was loaded from CareTestSequence.dll, context will be "CareTestSequence"
            if (GetRunContext() == "CareTestSequence")
            {
                doneButton.Visibility = System.Windows.Visibility.Visible;
                BacklightControl.Visibility = System.Windows.Visibility.Collapsed;
            }


            base.OnNavigatedTo(e);
        }


        // Called when the Done button is clicked.
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {

            // Bring the user back to whence he came, sail away to the
            // horizon in a vain attempt to find the source of the Nile...
            string exitNavString = GetExitNavString();
            if (exitNavString.Length > 0)
            {
                // In a sequence Done leads to the pass/fail page; elsewhere it only goes back.
                NavigationService.Navigate(new
                    Uri(exitNavString, UriKind.Relative));
            }
            else if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
        private void IncreaseB_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the registry maximum: with a maximum of 100, 99 becomes 100 and 100 stays
            // 100.
            intensityValue = intensityValue == maxBrightness ? (int)maxBrightness : intensityValue + 1;
            UpdateLightIntensityDisplay(intensityValue);
        }

        private void DecreaseB_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors IncreaseB_Click at the minimum: with a minimum of 10, 11 becomes 10 and 10
            // stays 10.
            intensityValue = intensityValue == minBrightness ? (int)minBrightness : intensityValue - 1;
            UpdateLightIntensityDisplay(intensityValue);
        }
        private void ButtonR_Click(object sender, RoutedEventArgs e)
        {
            // set the color of the screen
            SolidColorBrush backgroundColor = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            // Opaque red over the whole page. screenTest spans both grid rows, and a tap on the
            // page hides it again.
            screenTest.Fill = backgroundColor;
            screenTest.Visibility = Visibility.Visible;

        }
        private void ButtonG_Click(object sender, RoutedEventArgs e)
        {
            // set the color of the screen
            SolidColorBrush backgroundColor = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
            // Same as ButtonR_Click, with opaque green.
            screenTest.Fill = backgroundColor;
            screenTest.Visibility = Visibility.Visible;
        }
        private void ButtonB_Click(object sender, RoutedEventArgs e)
        {
            // set the color of the screen
            SolidColorBrush backgroundColor = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
            // Same as ButtonR_Click, with opaque blue.
            screenTest.Fill = backgroundColor;
            screenTest.Visibility = Visibility.Visible;
        }
        private void ButtonW_Click(object sender, RoutedEventArgs e)
        {
            // set the color of the screen
            SolidColorBrush backgroundColor = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            // Same as ButtonR_Click, with opaque white.
            screenTest.Fill = backgroundColor;
            screenTest.Visibility = Visibility.Visible;

        }
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // if the test rectangle is up, put it back down
            if (screenTest.Visibility == Visibility.Visible)
            {
                // Taps on the rectangle bubble up to LayoutRoot, so tapping the coloured area
                // clears it.
                screenTest.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateLightIntensityDisplay(int value)
        {
            BLIntesity.Text = value.ToString();
            // Sets both power sources to the same level and enables both; for example, a value of
            // 50 writes 50 for external power and 50 for battery.
            mBacklightObject.SetCurrentLevel(value, true, value, true);
        }

        private void ReadAlsValue()
        {
            // A failed read leaves the previous value stored and shown.
            UInt32 alsValue = 0;
            if (alsInterface != null)
            {
                try
                {
                    alsInterface.Read(out alsValue);
                }
                catch (Exception)
                {
                    return;
                }

                this.alsValue = alsValue;
                this.ALSValue.Text = this.alsValue.ToString();
            }
        }


        private void StartAlsTimer()
        {
            // Created once; later calls only restart the same timer.
            if (alsTimer == null)
            {
                alsTimer = new System.Windows.Threading.DispatcherTimer();
                alsTimer.Interval = TimeSpan.FromSeconds(1);
                alsTimer.Tick += new EventHandler(AlsTimerTimedOut);
            }
            alsTimer.Start();
        }

        private void AlsTimerTimedOut(object sender, EventArgs eargs)
        {
            this.ReadAlsValue();
            // Only while the switch is off, that is while compensation is on, the level chosen by
            // the driver is read back into the saved fields and shown.
            if (this.Backlight_control.IsChecked == false)
            {
                mBacklightObject.GetCurrentLevel(out mExPowerIntensity, out mExPowerEnabled, out mBatteryIntensity, out mBatteryEnabled);
                intensityValue = mExPowerIntensity;
                BLIntesity.Text = intensityValue.ToString();
            }
        }



    }
}
