// Stand-in for the phone's Silverlight runtime, System.Windows: the application object with its
// resources, and the element base that the page's controls share. Only what the page, the App,
// the host example and the XAML loader call.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class Application
    {
        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public UIElement RootVisual { get; set; }

        public Application()
        {
            // A new application starts with an empty UI queue, so nothing of an earlier one runs.
            Dispatcher.Ui = new Dispatcher();
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }
    }

    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public object this[object key]
        {
            get { return items.TryGetValue(key, out object value) ? value : null; }
            set { items[key] = value; }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public void Remove(object key)
        {
            items.Remove(key);
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.Ui;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<MouseButtonEventArgs> MouseLeftButtonDown;

        internal FrameworkElement Parent { get; set; }

        /// <summary>
        /// A touch on the element: a control acts on it when enabled; any other element gets
        /// MouseLeftButtonDown, which bubbles up to the root.
        /// </summary>
        public virtual void Tap()
        {
            var args = new MouseButtonEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null; element = element.Parent)
            {
                element.MouseLeftButtonDown?.Invoke(element, args);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>Names that the XAML loader registered on the root of this element's tree.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        internal FrameworkElement Root
        {
            get { return Parent == null ? this : Parent.Root; }
        }

        public object FindName(string name)
        {
            return Root.NameScope != null && Root.NameScope.TryGetValue(name, out object found) ? found : null;
        }

        /// <summary>True once the page that holds this element has been laid out.</summary>
        internal bool IsLoaded
        {
            get { return Root is Microsoft.Phone.Controls.PhoneApplicationPage page && page.Loaded; }
        }
    }
}
