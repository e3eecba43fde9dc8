// Stand-in for the phone's Microsoft.Phone.Controls: the page, the frame that navigates between
// pages with its back stack and the hardware back key, and the toolkit's ToggleSwitch. Only what
// the page, the App, the host example and the XAML loader call.
namespace Microsoft.Phone.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Navigation;

    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        /// <summary>Set by the frame once the page has been laid out, right after OnNavigatedTo.</summary>
        internal bool Loaded { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
        }

        /// <summary>The page shown; null before the first navigation and after the app has ended.</summary>
        public PhoneApplicationPage Content { get; private set; }

        public Uri CurrentSource { get; private set; }

        public IEnumerable<Uri> BackStack
        {
            get { return backStack.Select(entry => entry.Key); }
        }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// "/Page.xaml" is the page class Page of the app's assembly; "/Name;component/Page.xaml" is
        /// the class Page of assembly Name. The query goes into the page's NavigationContext.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            string path = parts[0].TrimStart('/');
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            Assembly assembly = component < 0 ? Application.Current.GetType().Assembly : Assembly.Load(path.Substring(0, component));
            string className = System.IO.Path.GetFileNameWithoutExtension(path);
            Type type = assembly.GetTypes().First(t => t.Name == className && typeof(PhoneApplicationPage).IsAssignableFrom(t));

            Leave(NavigationMode.New);
            if (Content != null)
            {
                backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(CurrentSource, Content));
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.NavigationContext = new NavigationContext();
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                page.NavigationContext.QueryString[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
            }
            Enter(source, page);
            return true;
        }

        public void GoBack()
        {
            Leave(NavigationMode.Back);
            KeyValuePair<Uri, PhoneApplicationPage> entry = backStack.Pop();
            Enter(entry.Key, entry.Value);
        }

        /// <summary>The hardware back key: goes back unless the page cancels; on the first page the app ends.</summary>
        public void PressBackKey()
        {
            var args = new CancelEventArgs();
            Content.OnBackKeyPress(args);
            if (args.Cancel)
            {
                return;
            }
            if (CanGoBack)
            {
                GoBack();
            }
            else
            {
                Leave(NavigationMode.Back);
                Content = null;
                CurrentSource = null;
            }
        }

        private void Leave(NavigationMode mode)
        {
            Content?.OnNavigatingFrom(new NavigatingCancelEventArgs(mode));
        }

        private void Enter(Uri source, PhoneApplicationPage page)
        {
            page.NavigationService = service;
            Content = page;
            CurrentSource = source;
            page.OnNavigatedTo(new NavigationEventArgs(source));
            page.Loaded = true;
        }
    }

    public class ToggleSwitch : FrameworkElement
    {
        private bool? isChecked = false;

        public object Header { get; set; }

        /// <summary>
        /// Raises Checked or Unchecked on a change once the page is loaded; before that the toolkit's
        /// inner toggle button does not exist yet and the value is only stored.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (value == isChecked)
                {
                    return;
                }
                isChecked = value;
                if (IsLoaded)
                {
                    (value == true ? Checked : value == false ? Unchecked : null)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public override void Tap()
        {
            if (IsEnabled)
            {
                IsChecked = IsChecked != true;
            }
        }
    }
}
