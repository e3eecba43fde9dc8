// The app's start, as the phone's application class does it: the frame that shows the pages, and
// the device's COM object, registered once and kept in the resources where the page finds it.
namespace LedKeypad
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.InteropServices;

    public class App : Application
    {
        public App()
        {
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;

            uint status = 0;
            try
            {
                ComBridge.RegisterComDll(LightsTest.ComAssemblyName, new Guid(LightsTest.ComGuid));
            }
            catch (Exception ex)
            {
                status = (uint)Marshal.GetHRForException(ex);
            }
            Resources.Add("OddtComStatus", status);
            if (status == 0)
            {
                Resources.Add("OddtCom", new OddtCom.Device().GetTransparentProxy());
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }
    }
}
