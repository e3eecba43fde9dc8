using System;
using System.Windows;
using LedKeypad;
using Microsoft.Phone.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LedKeypad.Tests
{
    public class PageTests
    {
        [Fact]
        public void NavigatingToThePageBuildsItFromItsXaml()
        {
            new Application();
            var frame = new PhoneApplicationFrame();

            frame.Navigate(new Uri("/LedKeypad;component/LightsTest.xaml", UriKind.Relative));

            var page = Assert.IsType<LightsTest>(frame.Content);
            Assert.Equal("LED KEYPAD", page.ApplicationTitle.Text);
            Assert.Equal("Keypad LED", page.LEDButton.Header);
            Assert.NotNull(page.vCam);
            Assert.Equal(Visibility.Collapsed, page.screenTest.Visibility);
            Assert.Equal(Visibility.Collapsed, page.doneButton.Visibility);
        }
    }
}
