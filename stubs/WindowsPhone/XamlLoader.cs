// Stands in for Silverlight's XAML reader behind Application.LoadComponent: builds a component's
// elements from the XAML embedded in its assembly.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Reads the XAML resource named after ";component/" in the locator from the component's
    /// assembly and builds it recursively: Fill applies attributes and property elements, Create
    /// instantiates each child and registers its x:Name with the component, and AddContent attaches
    /// it to the parent.
    /// </summary>
    internal class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content" };
        private readonly object component;

        private XamlLoader(object component)
        {
            this.component = component;
        }

        public static void Load(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + ";component/".Length);
            using (var xaml = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                new XamlLoader(component).Fill(component, XDocument.Load(xaml).Root);
            }
        }

        private void Fill(object target, XElement xml)
        {
            foreach (var attribute in xml.Attributes().Where(a => a.Name.Namespace == XNamespace.None))
            {
                SetAttribute(target, attribute.Name.LocalName, attribute.Value);
            }
            foreach (var child in xml.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    SetPropertyElement(target, child.Name.LocalName.Substring(dot + 1), child);
                }
                else
                {
                    AddContent(target, Create(child));
                }
            }
        }

        private object Create(XElement xml)
        {
            var type = FindType(xml.Name) ?? throw new TypeLoadException("no type for XAML element " + xml.Name);
            var element = Activator.CreateInstance(type);
            var name = (string)xml.Attribute(X + "Name");
            if (name != null)
            {
                (component as FrameworkElement)?.AddName(name, element);
                if (element is FrameworkElement named)
                {
                    named.Name = name;
                }
            }
            Fill(element, xml);
            return element;
        }

        private Type FindType(XName name)
        {
            var space = name.NamespaceName;
            var types = typeof(XamlLoader).Assembly.GetExportedTypes().Concat(component.GetType().Assembly.GetExportedTypes());
            if (space.StartsWith("clr-namespace:"))
            {
                var clr = space.Substring("clr-namespace:".Length).Split(';')[0];
                return types.FirstOrDefault(t => t.Namespace == clr && t.Name == name.LocalName);
            }
            return types.FirstOrDefault(t => (t.Namespace ?? "").StartsWith("System.Windows") && t.Name == name.LocalName);
        }

        private void SetAttribute(object target, string name, string value)
        {
            var type = target.GetType();
            var handlerEvent = type.GetEvent(name);
            if (handlerEvent != null)
            {
                var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handlerEvent.AddEventHandler(target, Delegate.CreateDelegate(handlerEvent.EventHandlerType, component, method));
                return;
            }
            var property = type.GetProperty(name);
            // Values starting with "{" are skipped, so markup extensions such as Binding or
            // StaticResource do nothing here, unlike Silverlight, which evaluates them; unknown
            // attributes are ignored rather than failing the load.
            if (property != null && property.CanWrite && !value.StartsWith("{"))
            {
                property.SetValue(target, Convert(value, property.PropertyType));
            }
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(Uri))
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Thickness))
            {
                // Only the four-value form is handled; Silverlight also accepts one uniform value
                // or two values.
                var n = value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Thickness(n[0], n[1], n[2], n[3]);
            }
            return type == typeof(object) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private void SetPropertyElement(object target, string name, XElement xml)
        {
            var property = target.GetType().GetProperty(name);
            if (property == null)
            {
                return;
            }
            foreach (var child in xml.Elements())
            {
                var value = Create(child);
                var current = property.GetValue(target);
                if (current is IDictionary dictionary)
                {
                    dictionary[(string)child.Attribute(X + "Name")] = value;
                }
                else if (current is IList list)
                {
                    list.Add(value);
                }
                else
                {
                    property.SetValue(target, value);
                }
            }
        }

        private static void AddContent(object target, object child)
        {
            var property = ContentProperties.Select(name => target.GetType().GetProperty(name)).First(p => p != null);
            if (property.GetValue(target) is IList list)
            {
                list.Add(child);
            }
            else
            {
                property.SetValue(target, child);
            }
        }
    }
}
