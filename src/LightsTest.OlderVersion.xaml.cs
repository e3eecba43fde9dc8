/*
 * A diagnostics page for testing the display backlight, the keypad LED, the camera flash lamp and
 * full-screen colour fills. When launched with a "CareTestSequence" context, it hands the result
 * to a pass/fail page. On arrival it takes COM objects from application resources, records the
 * backlight's ambient-light compensation mode and levels, and polls the light sensor once a second
 * while compensation is on. On leaving it writes that record back, turns the keypad LED off, stops
 * the camera and timer and closes the sensor. Test actions set a shared completion flag that
 * enables the done button.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone;
using OddtAttributes;
using System.Windows.Threading;
using System.Threading;

namespace LedKeypad
{
    public partial class LightsTest : PhoneApplicationPage
    {
        public const string ComGuid = "A7EC9AB4-254D-420d-A896-35CD093BC799";
        public const string ComAssemblyName = "OddtCom.dll";

        /// <summary>
        /// Inclusive range that the increase and decrease buttons step intensityValue through, one
        /// unit per click.
        /// </summary>
        const int MaxLight = 20;
        const int MinLight = 0;

        /// <summary>
        /// Level shown in BLIntesity; OnNavigatedTo replaces it with the external-power level read
        /// from the device.
        /// </summary>
        int intensityValue = 20;

        /// <summary>
        /// Taken from the "OddtCom" resource by InitializeCom and stays null if that fails, which
        /// is why OnNavigatingFrom calls it null-conditionally.
        /// </summary>
        IBacklightInterface mBacklightObject;

        /// <summary>
        /// Device state recorded in OnNavigatedTo and written back in OnNavigatingFrom, so leaving
        /// the page restores the backlight settings in effect on arrival.
        /// </summary>
        Boolean mALSCompensated;
        Boolean mBatteryEnabled;
        Boolean mExPowerEnabled;
        int mBatteryIntensity;
        int mExPowerIntensity;
        /// <summary>
        /// Set by test actions and reset on arrival; HandleTaskCompletion copies it into
        /// doneButton.IsEnabled.
        /// </summary>
        bool mTaskCompleted;

        /// <summary>
        /// Camera created by FlashToggle_Checked to drive the flash lamp; it stays referenced after
        /// the flash test.
        /// </summary>
        VideoCamera cam;

        /// <summary>
        /// The same resource object as mBacklightObject, cast to a second interface; opened in
        /// InitializeCom and closed in OnNavigatingFrom.
        /// </summary>
        IAlsDiagInterface alsInterface;
        private uint alsValue;
        /// <summary>
        /// Created lazily by StartAlsTimer and set to null on leaving, so a later visit builds a
        /// fresh timer.
        /// </summary>
        DispatcherTimer alsTimer;

        // Constructor
        public LightsTest()
        {
            InitializeComponent();

            // Stays hidden unless OnNavigatedTo finds the care-sequence context.
            doneButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true when the "OddtComStatus" resource is zero and both casts and Open succeed.
        /// Exceptions raised while reading or casting the resources, or from Open, are logged and
        /// leave false. Fields assigned before a throwing Open keep their values.
        /// </summary>
        private bool InitializeCom()
        {
            bool retVal = false;

            try
            {
                // Unboxes as UInt32, so the stored value must be a boxed uint; any other type
                // throws and the method returns false.
                UInt32 comStatus = (UInt32)Application.Current.Resources["OddtComStatus"];
                if (comStatus == 0) // HRESULT S_OK
                {
                    mBacklightObject = (IBacklightInterface)Application.Current.Resources["OddtCom"];
                    alsInterface = (IAlsDiagInterface)Application.Current.Resources["OddtCom"];

                    alsInterface.Open();

                    retVal = true;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Checked means manual brightness: compensation is switched off and the step buttons are
        /// enabled. This also counts as completing the test.
        /// </summary>
        private void KeyPadToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            mBacklightObject.SetALSCompensationMode(false);
            DecreaseB.IsEnabled = true;
            IncreaseB.IsEnabled = true;

            //Tell caller that the test is complete
            if (GetRunContext() == "CareTestSequence")
            {
                // Made visible but disabled here; HandleTaskCompletion below enables it at once
                // because mTaskCompleted is already true.
                doneButton.Visibility = System.Windows.Visibility.Visible;
                doneButton.IsEnabled = false;
            }

            mTaskCompleted = true;
            HandleTaskCompletion();


        }

        /// <summary>
        /// Hands brightness back to the sensor and locks the step buttons. The completion flag is
        /// left as it is, and the sensor timer is not restarted here.
        /// </summary>
        private void KeyPadToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            mBacklightObject.SetALSCompensationMode(true);
            DecreaseB.IsEnabled = false;
            IncreaseB.IsEnabled = false;
        }

        /// <summary>
        /// The test is marked complete before the camera is touched, so the done button enables
        /// even if the camera fails.
        /// </summary>
        private void FlashToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            mTaskCompleted = true;
            HandleTaskCompletion();

            // Tell user this app will interfere with media playback
            MessageBox.Show("Running this application will pause ongoing music/voice.");
            try
            {
                cam = new VideoCamera();

                // The lamp, the content handlers and recording are set up only after the camera
                // reports it is initialised.
                cam.Initialized += (senders, aargs) =>
                {
                    cam.LampEnabled = true;
                    cam.RecordingStopped += this.OnRecordingStopped;
                    cam.ThumbnailSavedToDisk += this.OnThumbnailSavedToDisk;
                    cam.StartRecording();

                    //Wait 4 seconds to check that the flash is turning on
                    Thread waiter = new Thread(
                        new ThreadStart(
                            () =>
                            {
                                try
                                {
                                    // Disable switch while the flash is being tested
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        FlashButton.IsEnabled = false;
                                    });

                                    // Allow camera to turn on for 4 seconds to test flashlight
                                    Thread.Sleep(4000);

                                    //Turn the camera off 
                                    cam.StopRecording();

                                    // Turn flash switch off in UI
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        FlashButton.IsChecked = false;
                                    });

                                    Thread.Sleep(1000);

                                    // Enable switch after flash is turned off
                                    this.Dispatcher.BeginInvoke(() =>
                                    {
                                        FlashButton.IsEnabled = true;
                                    });

                                    // Any exception inside this thread ends it with nothing
                                    // logged.
                                    cam.Dispose();
                                }
                                catch (System.Exception)
                                {
                                }
                            }));
                    waiter.Name = "waiter";
                    waiter.Start();
                };

                // The Initialized handler is attached above, before the camera is handed to vCam.
                vCam.SetSource(cam);
            }
            catch (System.Exception)
            {
                // If creating or attaching the camera throws, the switch is turned back off.
                FlashButton.IsChecked = false;
            }

        }

        /// <summary>
        /// Only stops recording; the camera object is not disposed here.
        /// </summary>
        private void FlashPadToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                if (cam != null)
                {
                    cam.StopRecording();
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }

        }

        private void LEDPadToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Level 0 is the same value OnNavigatingFrom writes when leaving the page.
                mBacklightObject.SetLEDKeyLevel(0);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
        private void LEDToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The flag is set before the device call, so the done button enables even if
                // SetLEDKeyLevel throws.
                mTaskCompleted = true;

                HandleTaskCompletion();
                mBacklightObject.SetLEDKeyLevel(40);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }


        /// <summary>
        /// Get context data for determining how the test is being run.  Context can be from any of following:
        ///   Installed as normal application
        ///   Launched from Engineering Screen
        ///   Launched from Care Test Suite
        /// </summary>
        /// <returns>Returns the context string, or an empty string if none was given</returns>
        private string GetRunContext()
        {
            // Empty when the query string has no "context" key; callers compare the result with
            // "CareTestSequence".
            string context = string.Empty;

            if (NavigationContext.QueryString.ContainsKey("context"))
            {
                context = NavigationContext.QueryString["context"];
            }

            return context;
        }

        /// <summary>
        /// Handle UI display of done button, based on test being run in CareTestSequence and the test being completed 
        /// by completing any one of its functions
        /// </summary>
        private void HandleTaskCompletion()
        {
            // The button's enabled state simply mirrors the flag; visibility is decided elsewhere.
            if (mTaskCompleted == true)
            {
                doneButton.IsEnabled = true;
            }
            else
            {
                doneButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Deletes the video the camera saved to isolated storage. A missing file raises an
        /// exception rather than being ignored.
        /// </summary>
        public void OnRecordingStopped(object sender, Microsoft.Phone.ContentReadyEventArgs e)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (isoStore.FileExists(e.RelativePath) == false)
            {
                throw new Exception("OnRecordingStopped(): The video " + e.RelativePath + " doesn't exist.");
            }

            isoStore.DeleteFile(e.RelativePath);
        }

        /// <summary>
        /// Deletes the thumbnail the same way; a missing file throws.
        /// </summary>
        public void OnThumbnailSavedToDisk(object sender, Microsoft.Phone.ContentReadyEventArgs e)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (isoStore.FileExists(e.RelativePath) == false)
            {
                throw new Exception("OnImageSavedToDisk(): The thumbnail " + e.RelativePath + " doesn't exist.");
            }

            isoStore.DeleteFile(e.RelativePath);
        }

        /// <summary>
        /// An empty result makes DoneButton_Click pop the back stack instead of navigating.
        /// </summary>
        private string GetExitNavString()
        {
            string navPath = string.Empty;

            if (GetRunContext() == "CareTestSequence")
            {
                navPath = "/CareTestSequence;component/PassFailPage.xaml?id=Keypad LED Test";
            }

            return navPath;
        }

        /// <summary>
        /// One try block wraps the device restore and camera shutdown, so a throw skips the later
        /// steps in it. Timer and sensor cleanup below still run.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                mBacklightObject?.SetALSCompensationMode(mALSCompensated);
                mBacklightObject?.SetCurrentLevel(mExPowerIntensity, mExPowerEnabled, mBatteryIntensity, mBatteryEnabled);
                mBacklightObject?.SetLEDKeyLevel(0);
                if (cam != null)
                {
                    // The lamp is disabled before recording stops, and the camera is then
                    // reassigned to vCam.
                    cam.LampEnabled = false;
                    cam.StopRecording();
                    vCam.SetSource(cam);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            if (alsTimer != null)
            {
                alsTimer.Stop();
                alsTimer = null;
            }

            if (alsInterface != null)
            {
                // Pairs with the Open call in InitializeCom.
                alsInterface.Close();
            }

            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Sets "TestSequenceBack" to true on every back press. The key is removed first because
        /// Add throws on an existing key.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Remove-Add to handle multiple attempts to back out of a test
            Application.Current.Resources.Remove("TestSequenceBack");
            Application.Current.Resources.Add("TestSequenceBack", true);
        }

        /// <summary>
        /// Runs on every arrival. When COM initialises, it reads the compensation mode and sets the
        /// switch to its inverse. Locked step buttons and sensor polling follow when compensation
        /// is on. It then records the levels and resets completion. On failure the switch is
        /// disabled and nothing is recorded.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (InitializeCom() == true)
            {
                mBacklightObject.GetALSCompensationMode(out mALSCompensated);

                Backlight_control.IsEnabled = true;
                Backlight_control.IsChecked = !mALSCompensated;

                if (mALSCompensated)
                {
                    DecreaseB.IsEnabled = false;
                    IncreaseB.IsEnabled = false;
                    StartAlsTimer();
                }
                else
                {
                    DecreaseB.IsEnabled = true;
                    IncreaseB.IsEnabled = true;
                }

                mBacklightObject.GetCurrentLevel(out mExPowerIntensity, out mExPowerEnabled, out mBatteryIntensity, out mBatteryEnabled);

                // For example, if the device reports 12 on external power, the display shows 12
                // and the first increase click gives 13.
                intensityValue = mExPowerIntensity;
                BLIntesity.Text = intensityValue.ToString();

                mTaskCompleted = false;
                HandleTaskCompletion();

            }
            else
            {
                Backlight_control.IsEnabled = false;
            }

            // Collapsed in every context, not only in the care sequence.
            BacklightControl.Visibility = System.Windows.Visibility.Collapsed;

            // Tell caller that the test is complete
            if (GetRunContext() == "CareTestSequence")
            {
                doneButton.Visibility = System.Windows.Visibility.Visible;
                BacklightControl.Visibility = System.Windows.Visibility.Collapsed;
                //Note that this test completes when any item test is complete
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// In a care sequence this goes forward to the pass/fail page; otherwise it goes back if it
        /// can, and does nothing when it can't.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            string exitNav = GetExitNavString();

            if (exitNav.Length > 0)
            {
                NavigationService.Navigate(new Uri(exitNav, UriKind.RelativeOrAbsolute));
            }

            // Do a pop, instead of setting a flag, for consistancy with other navigation calls.
            else if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void IncreaseB_Click(object sender, RoutedEventArgs e)
        {
            // Clamps by equality: 19 becomes 20 and 20 stays 20.
            intensityValue = (intensityValue == MaxLight) ? MaxLight : intensityValue + 1;
            UpdateLightIntensityDisplay(intensityValue);
        }

        private void DecreaseB_Click(object sender, RoutedEventArgs e)
        {
            // At 0 the value stays 0; otherwise it drops by one.
            intensityValue = (intensityValue == MinLight) ? MinLight : intensityValue - 1;
            UpdateLightIntensityDisplay(intensityValue);
        }

        private void ButtonR_Click(object sender, RoutedEventArgs e)
        {
            // Each colour button covers the screen with an opaque fill; tapping LayoutRoot hides
            // it again.
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            screenTest.Fill = brush;
            screenTest.Visibility = System.Windows.Visibility.Visible;
        }

        private void ButtonG_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
            screenTest.Fill = brush;
            screenTest.Visibility = System.Windows.Visibility.Visible;
        }

        private void ButtonB_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
            screenTest.Fill = brush;
            screenTest.Visibility = System.Windows.Visibility.Visible;
        }

        private void ButtonW_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            screenTest.Fill = brush;
            screenTest.Visibility = System.Windows.Visibility.Visible;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (screenTest.Visibility == System.Windows.Visibility.Visible)
            {
                screenTest.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UpdateLightIntensityDisplay(int value)
        {
            BLIntesity.Text = value.ToString();
            // Writes the same level to both the external-power and battery settings and enables
            // both. Compensation mode is left as it is, and the recorded levels are restored on
            // leaving.
            mBacklightObject.SetCurrentLevel(value, true, value, true);
            mTaskCompleted = true;
            HandleTaskCompletion();
        }

        /// <summary>
        /// Does nothing when the sensor interface is null. A read that throws is logged, and the
        /// previous value stays displayed.
        /// </summary>
        private void ReadAlsValue()
        {
            uint value = 0;
            if (alsInterface != null)
            {
                try
                {
                    alsInterface.Read(out value);
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                    return;
                }
                this.alsValue = value;
                ALSValue.Text = alsValue.ToString();
            }
        }

        private void StartAlsTimer()
        {
            if (alsTimer == null)
            {
                // DispatcherTimer ticks on the UI thread, so ReadAlsValue can set ALSValue.Text
                // directly; an existing timer is reused.
                alsTimer = new DispatcherTimer();
                alsTimer.Interval = TimeSpan.FromSeconds(1);
                alsTimer.Tick += AlsTimerTimedOut;
            }
            alsTimer.Start();
        }

        private void AlsTimerTimedOut(object sender, EventArgs eargs)
        {
            ReadAlsValue();
        }

    }

    /// <summary>
    /// For a ComImport interface, member order must match the native vtable order, so methods can't
    /// be reordered or inserted.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("2DF80FED-2429-4BD5-8FCE-E65DB2E08862")]
    interface IBacklightInterface
    {
        void GetALSCompensationMode(out Boolean bAlsCompMode);
        /// <summary>
        /// The level and enable flag for external power come first, then those for battery;
        /// SetCurrentLevel takes the same order.
        /// </summary>
        void GetCurrentLevel(out int dwBrightness_ExPower, out Boolean fEnable_ExPower, out int dwBrightness_Battery, out Boolean fEnable_Battery);
        void SetALSCompensationMode(Boolean bAlsCompMode);
        void SetCurrentLevel(int dwBrightness_ExPower, Boolean fEnable_ExPower, int dwBrightness_Battery, Boolean fEnable_Battery);
        void SetLEDKeyLevel(int dwBrightness);
    }

    /// <summary>
    /// Open must precede Read; Close is called when the page is left.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6E37758B-6767-4182-870A-F4E00985432E")]
    interface IAlsDiagInterface
    {
        void Open();
        void Close();
        void Read(out uint alsValue);
    }

}
