// Stand-in for the phone's XAML parser, behind Application.LoadComponent: builds a page's element
// tree from its XAML, embedded in the page's assembly, with System.Xml.
namespace System.Windows
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlLanguage = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows" };

        /// <summary>"/Assembly;component/Path.xaml" names the resource Path.xaml of that assembly.</summary>
        public static void Load(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                var root = (FrameworkElement)component;
                root.NameScope = new Dictionary<string, object>();
                Fill(component, XDocument.Load(stream).Root, root);
            }
        }

        private static object Create(XElement element, FrameworkElement root)
        {
            string ns = element.Name.NamespaceName;
            IEnumerable<string> candidates = ns == Presentation
                ? PresentationNamespaces
                : new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            Type type = candidates
                .SelectMany(name => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name + "." + element.Name.LocalName)))
                .FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new InvalidOperationException("XAML element type not found: " + element.Name);
            }
            object instance = Activator.CreateInstance(type);
            Fill(instance, element, root);
            return instance;
        }

        private static void Fill(object target, XElement element, FrameworkElement root)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlLanguage)
                {
                    if (name == "Name")
                    {
                        root.NameScope[attribute.Value] = target;
                        type.GetProperty("Name")?.SetValue(target, attribute.Value);
                    }
                    continue;
                }
                // Dotted names (attached properties such as Grid.Row) and attributes in other
                // namespaces are skipped here, whereas the Silverlight parser sets attached
                // properties.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name.Contains("."))
                {
                    continue;
                }
                EventInfo eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                    {
                        throw new MissingMethodException(root.GetType().FullName, attribute.Value);
                    }
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                // Markup extensions such as {Binding} or {StaticResource} are left unset here,
                // unlike the Silverlight parser, which resolves them; other values only go through
                // Enum.Parse or Convert.ChangeType, not the type converters the real parser uses
                // for brushes and thicknesses.
                if (property == null || !property.CanWrite || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (valueType == typeof(object))
                {
                    valueType = typeof(string);
                }
                object value = valueType.IsEnum
                    ? Enum.Parse(valueType, attribute.Value)
                    : Convert.ChangeType(attribute.Value, valueType, System.Globalization.CultureInfo.InvariantCulture);
                property.SetValue(target, value);
            }

            foreach (XElement child in element.Elements())
            {
                string[] propertyElement = child.Name.LocalName.Split('.');
                if (propertyElement.Length == 2)
                {
                    // A property element such as Rectangle.Fill: set where the type has it.
                    PropertyInfo property = type.GetProperty(propertyElement[1]);
                    if (property != null)
                    {
                        property.SetValue(target, Create(child.Elements().Single(), root));
                    }
                    continue;
                }
                object instance = Create(child, root);
                if (target is Controls.Panel panel)
                {
                    panel.Children.Add((UIElement)instance);
                }
                else
                {
                    // A child of any non-panel goes into a property named Content, whereas the
                    // Silverlight parser uses the type's ContentPropertyAttribute.
                    type.GetProperty("Content").SetValue(target, instance);
                }
                ((UIElement)instance).Parent = (FrameworkElement)target;
            }
        }
    }
}
