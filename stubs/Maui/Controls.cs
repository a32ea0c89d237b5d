// Stand-in for MAUI Controls: plain elements that hold their values and keep a tree the host can walk.
// Nothing is laid out or drawn.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Internals
{
    public interface INameScope
    {
        void RegisterName(string name, object scopedElement);
        object FindByName(string name);
    }

    // The names of a page, set on its root as MAUI does.
    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> names = new();

        public static void SetNameScope(Element element, INameScope scope) => element.scope = scope;

        /// <summary>
        /// A duplicate name replaces the earlier element in this stub, where MAUI's NameScope
        /// throws an ArgumentException.
        /// </summary>
        public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;

        public object FindByName(string name) => names.TryGetValue(name, out var found) ? found : null;
    }
}

namespace Microsoft.Maui.Controls
{
    public class BindableProperty
    {
        public BindableProperty(string propertyName) { PropertyName = propertyName; }

        public string PropertyName { get; }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        public object BindingContext { get; set; }

        /// <summary>
        /// Raised only through OnPropertyChanged, which no property setter in this stub calls,
        /// whereas MAUI raises it whenever a bindable property such as Text changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Element : BindableObject, INameScope
    {
        internal INameScope scope;
        readonly Dictionary<string, object> attached = new();

        public Element Parent { get; internal set; }

        // The x:Name of the element.
        public string StyleId { get; set; }

        // The name scope set on this element or the nearest parent; none throws, as under MAUI.
        INameScope Scope()
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.scope != null)
                    return e.scope;
            throw new InvalidOperationException("this element is not in a namescope");
        }

        public object FindByName(string name) => Scope().FindByName(name);

        void INameScope.RegisterName(string name, object scopedElement)
        {
            Scope().RegisterName(name, scopedElement);
            if (scopedElement is Element element)
                element.StyleId = name;
        }

        object INameScope.FindByName(string name) => FindByName(name);

        // Attached properties (Grid.Row, Shell.FlyoutBehavior, ...) by "Owner.Property".
        public object GetAttached(string key) => attached.TryGetValue(key, out var value) ? value : null;

        public void SetAttached(string key, object value) => attached[key] = value;

        // The children the host walks: content, layout children, shell items.
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal static T Adopt<T>(Element parent, T child) where T : Element
        {
            if (child != null)
                child.Parent = parent;
            return child;
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = new("BackgroundColor");

        Style style;

        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public double TranslationY { get; set; }
        public double Opacity { get; set; } = 1;
        public double Scale { get; set; } = 1;
        public Color BackgroundColor { get; set; }
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public ResourceDictionary Resources { get; set; } = new();

        public Style Style
        {
            get => style;
            set
            {
                style = value;
                // Setters are copied once by reflection when the style is assigned; MAUI instead
                // applies them as bindable property values and removes them when the style is
                // replaced.
                value?.ApplyTo(this);
            }
        }

        public event EventHandler SizeChanged;

        internal void SetSize(double width, double height)
        {
            if (Width == width && Height == height)
                return;
            Width = width;
            Height = height;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets TranslationY at once and ignores x, length and easing, returning true. MAUI
        /// animates both axes over length milliseconds and returns false when the animation
        /// completes, true only when it was cancelled.
        /// </summary>
        public Task<bool> TranslateTo(double x, double y, uint length = 250, Easing easing = null)
        {
            TranslationY = y;
            return Task.FromResult(true);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = new("HorizontalOptions");
        public static readonly BindableProperty VerticalOptionsProperty = new("VerticalOptions");
        public static readonly BindableProperty MarginProperty = new("Margin");

        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public Thickness Margin { get; set; }
        public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
    }

    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, Element.Adopt(owner, item));
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, Element.Adopt(owner, item));
        }
    }

    public class Layout : View
    {
        public Layout() { Children = new ElementCollection<View>(this); }

        public IList<View> Children { get; }
        public Thickness Padding { get; set; }

        public override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackBase : Layout
    {
        public double Spacing { get; set; }
    }

    public class StackLayout : StackBase
    {
        public StackOrientation Orientation { get; set; }
    }

    public class VerticalStackLayout : StackBase { }

    public class HorizontalStackLayout : StackBase { }

    public class AbsoluteLayout : Layout { }

    public class Grid : Layout
    {
        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public double RowSpacing { get; set; }

        public static void SetRow(BindableObject view, int value) => ((Element)view).SetAttached("Grid.Row", value);
        public static void SetColumn(BindableObject view, int value) => ((Element)view).SetAttached("Grid.Column", value);
        public static void SetRowSpan(BindableObject view, int value) => ((Element)view).SetAttached("Grid.RowSpan", value);
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class ContentView : View
    {
        View content;

        public View Content
        {
            get => content;
            set => content = Adopt(this, value);
        }

        public Thickness Padding { get; set; }

        public override IEnumerable<Element> LogicalChildren => content == null ? base.LogicalChildren : new[] { content };
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get; set; } = -1;
        public bool HasShadow { get; set; }
        public Color BorderColor { get; set; }
        public bool IsClippedToBounds { get; set; }
    }

    public class ScrollView : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextColorProperty = new("TextColor");
        public static readonly BindableProperty FontSizeProperty = new("FontSize");
        public static readonly BindableProperty FontAttributesProperty = new("FontAttributes");

        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Thickness Padding { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public int MaxLines { get; set; } = -1;
    }

    public class Button : View
    {
        public static readonly BindableProperty TextColorProperty = new("TextColor");
        public static readonly BindableProperty CornerRadiusProperty = new("CornerRadius");
        public static readonly BindableProperty FontAttributesProperty = new("FontAttributes");
        public static readonly BindableProperty PaddingProperty = new("Padding");

        public string Text { get; set; }
        public Color TextColor { get; set; }
        public int CornerRadius { get; set; } = -1;
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Thickness Padding { get; set; }

        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; }
        public Color TextColor { get; set; }
        public bool IsPassword { get; set; }
    }

    public class Image : View
    {
        public string Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
        public double CornerRadius { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    public class GestureRecognizer : Element { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get; set; }

        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;

        public void SendPan(View sender, GestureStatus status, double totalY)
        {
            PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, 1, 0, totalY));
        }
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// gestureId and totalx are dropped, so no GestureId or TotalX is exposed, unlike MAUI's
        /// PanUpdatedEventArgs.
        /// </summary>
        public PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx, double totaly)
        {
            StatusType = type;
            TotalY = totaly;
        }

        public GestureStatus StatusType { get; }
        public double TotalY { get; }
    }

    public enum GestureStatus { Started, Running, Completed }

    public class Command : ICommand
    {
        readonly Action execute;

        public Command(Action execute) { this.execute = execute; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(BindableObject target)
        {
            foreach (var setter in Setters)
                target.GetType().GetProperty(setter.Property.PropertyName)?.SetValue(target, setter.Value);
        }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public IList<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public bool TryFind(string key, out object value)
        {
            if (TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries)
                if (merged.TryFind(key, out value))
                    return true;
            return false;
        }
    }

    public class DataTemplate
    {
        public DataTemplate(Type type) { Type = type; }

        public Type Type { get; }

        public object CreateContent() => Activator.CreateInstance(Type);
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        /// <summary>
        /// The sides are not stored, so a Padding or Margin carries no size in this stub, whereas
        /// MAUI keeps Left, Top, Right and Bottom.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom) { }

        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public struct LayoutOptions
    {
        /// <summary>
        /// All eight options are the same default value in this stub, so they cannot be told apart,
        /// while MAUI gives each its own alignment and expand flag.
        /// </summary>
        public static readonly LayoutOptions Start = new();
        public static readonly LayoutOptions Center = new();
        public static readonly LayoutOptions End = new();
        public static readonly LayoutOptions Fill = new();
        public static readonly LayoutOptions StartAndExpand = new();
        public static readonly LayoutOptions CenterAndExpand = new();
        public static readonly LayoutOptions EndAndExpand = new();
        public static readonly LayoutOptions FillAndExpand = new();
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        /// <summary>
        /// Value and unit type are not stored, so Auto, Star and absolute lengths are
        /// indistinguishable in this stub, unlike MAUI's GridLength.
        /// </summary>
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { }

        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);
    }

    public enum FontAttributes { Bold }

    public enum Aspect { AspectFill }

    public enum LineBreakMode { WordWrap }

    public enum StackOrientation { Horizontal }

    public class Easing
    {
        public static readonly Easing SinOut = new();
    }
}

namespace Microsoft.Maui.Controls.Compatibility
{
    // Marks the namespace that the Droid files name.
    public static class Forms { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    // Marks the namespace that a terminal file names.
    public sealed class Android { }
}

namespace Microsoft.Maui.Controls.Xaml
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath) { }
    }
}
