// Stand-in for the test sequence's pass/fail page, where the sequence records a test's result: it
// shows the id of the test that led to it.
namespace CareTestSequence
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;

    public class PassFailPage : PhoneApplicationPage
    {
        private readonly TextBlock testId = new TextBlock();

        public PassFailPage()
        {
            Content = testId;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            NavigationContext.QueryString.TryGetValue("id", out string id);
            testId.Text = id;
            Console.WriteLine("pass/fail page for " + id);
            base.OnNavigatedTo(e);
        }
    }
}
