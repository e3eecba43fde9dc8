// The page's generated part, as the phone's markup compiler writes it from LightsTest.xaml: a field
// per x:Name and InitializeComponent, which loads the XAML and looks each named element up.
namespace LedKeypad
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using Microsoft.Phone;
    using Microsoft.Phone.Controls;

    public partial class LightsTest : PhoneApplicationPage
    {
        internal Grid LayoutRoot;
        internal StackPanel TitlePanel;
        internal TextBlock ApplicationTitle;
        internal TextBlock PageTitle;
        internal StackPanel BacklightControl;
        internal ToggleSwitch Backlight_control;
        internal StackPanel BLIntensityPanel;
        internal TextBlock textBlock1;
        internal TextBox BLIntesity;
        internal Button DecreaseB;
        internal Button IncreaseB;
        internal TextBlock textBlock2;
        internal TextBox ALSValue;
        internal Button buttonR;
        internal Button buttonG;
        internal Button buttonB;
        internal Button buttonW;
        internal ToggleSwitch LEDButton;
        internal ToggleSwitch FlashButton;
        internal Button doneButton;
        internal CameraVisualizer vCam;
        internal Rectangle screenTest;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/LedKeypad;component/LightsTest.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            TitlePanel = (StackPanel)FindName("TitlePanel");
            ApplicationTitle = (TextBlock)FindName("ApplicationTitle");
            PageTitle = (TextBlock)FindName("PageTitle");
            BacklightControl = (StackPanel)FindName("BacklightControl");
            Backlight_control = (ToggleSwitch)FindName("Backlight_control");
            BLIntensityPanel = (StackPanel)FindName("BLIntensityPanel");
            textBlock1 = (TextBlock)FindName("textBlock1");
            BLIntesity = (TextBox)FindName("BLIntesity");
            DecreaseB = (Button)FindName("DecreaseB");
            IncreaseB = (Button)FindName("IncreaseB");
            textBlock2 = (TextBlock)FindName("textBlock2");
            ALSValue = (TextBox)FindName("ALSValue");
            buttonR = (Button)FindName("buttonR");
            buttonG = (Button)FindName("buttonG");
            buttonB = (Button)FindName("buttonB");
            buttonW = (Button)FindName("buttonW");
            LEDButton = (ToggleSwitch)FindName("LEDButton");
            FlashButton = (ToggleSwitch)FindName("FlashButton");
            doneButton = (Button)FindName("doneButton");
            vCam = (CameraVisualizer)FindName("vCam");
            screenTest = (Rectangle)FindName("screenTest");
        }
    }
}
