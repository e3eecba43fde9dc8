// Stand-in for the phone's Silverlight runtime: the controls, shapes, brushes and input arguments
// that the page's XAML and code use. Only what the page, the host example and the XAML loader call.
namespace System.Windows.Controls
{
    using System.Collections.Generic;

    /// <summary>
    /// Controls, shapes, brushes and a color that only hold their values. Unlike other elements, a
    /// Button's Tap raises Click, only while it is enabled, and sends no MouseLeftButtonDown up the
    /// tree.
    /// </summary>
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }

        public event EventHandler<RoutedEventArgs> Click;

        public override void Tap()
        {
            if (IsEnabled)
            {
                Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}
