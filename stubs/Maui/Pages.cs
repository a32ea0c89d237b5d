// Stand-in for MAUI pages, Shell and Application: pages keep their lifecycle, Shell keeps routes and a pushed stack.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        Task PushAsync(Page page);
    }

    public sealed class NavigatedToEventArgs : EventArgs
    {
        internal NavigatedToEventArgs() { }
    }

    public enum FlyoutBehavior { Disabled, Flyout }

    public class Page : VisualElement
    {
        public string Title { get; set; }

        public INavigation Navigation { get; } = new ShellNavigation();

        /// <summary>
        /// The task is already complete when it is returned and its result is always true, unlike
        /// MAUI, whose alert task completes only when the user closes the alert.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string cancel)
        {
            Phone.ShowAlert(title, message);
            return Task.FromResult(true);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnAppearing() { }

        protected virtual void OnDisappearing() { }

        protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }

        internal void SendAppearing()
        {
            SetSize(Phone.ScreenWidth, Phone.ScreenHeight);
            OnAppearing();
            OnNavigatedTo(new NavigatedToEventArgs());
        }

        internal void SendDisappearing() => OnDisappearing();

        sealed class ShellNavigation : INavigation
        {
            public Task PushAsync(Page page)
            {
                Shell.Current.Push(page);
                return Task.CompletedTask;
            }
        }
    }

    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get => content;
            set => content = Adopt(this, value);
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? base.LogicalChildren : new[] { content };
    }

    public class NavigationPage : Page
    {
        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
    }

    public class ShellContent : Element
    {
        Page page;

        public string Title { get; set; }
        public string Route { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public bool FlyoutItemIsVisible { get; set; } = true;

        // The page is created once, the first time the route is shown.
        internal Page Page => page ??= (Page)ContentTemplate.CreateContent();
    }

    public class Shell : Page
    {
        readonly List<Page> stack = new();
        ShellContent current;
        object flyoutHeader;
        bool shown;

        public Shell() { Items = new ElementCollection<ShellContent>(this); }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellContent> Items { get; }

        public bool FlyoutIsPresented { get; set; }

        public object FlyoutHeader
        {
            get => flyoutHeader;
            set => flyoutHeader = value is Element element ? Adopt(this, element) : value;
        }

        public Page CurrentPage => stack.Count > 0 ? stack[^1] : current?.Page;

        public static void SetFlyoutBehavior(BindableObject obj, FlyoutBehavior value) => ((Element)obj).SetAttached("Shell.FlyoutBehavior", value);

        public static FlyoutBehavior GetFlyoutBehavior(BindableObject obj) => ((Element)obj).GetAttached("Shell.FlyoutBehavior") as FlyoutBehavior? ?? FlyoutBehavior.Flyout;

        public Task GoToAsync(string state)
        {
            // A route is found only when it equals an item's Route once leading slashes are
            // trimmed, and anything that matches no item throws. MAUI's GoToAsync also handles
            // query strings, ".." and routes registered with Routing.RegisterRoute.
            var route = state.TrimStart('/');
            var content = Items.FirstOrDefault(item => item.Route == route)
                ?? throw new ArgumentException($"unable to find route {state}");
            var old = CurrentPage;
            stack.Clear();
            current = content;
            if (shown && old != content.Page)
            {
                old?.SendDisappearing();
                content.Page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal void Push(Page page)
        {
            var old = CurrentPage;
            stack.Add(page);
            old?.SendDisappearing();
            page.SendAppearing();
        }

        internal void Pop()
        {
            if (stack.Count == 0)
                return;
            var top = stack[^1];
            stack.RemoveAt(stack.Count - 1);
            top.SendDisappearing();
            CurrentPage.SendAppearing();
        }

        // The window shows the shell: its own OnAppearing, then its current page.
        internal void Show()
        {
            shown = true;
            current ??= Items.First();
            SendAppearing();
            CurrentPage.SendAppearing();
        }

        public override IEnumerable<Element> LogicalChildren => Items;
    }

    public class Application : Element
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public Page MainPage { get; set; }

        public ResourceDictionary Resources { get; set; } = new();

        protected virtual void OnSleep() { }

        protected virtual void OnResume() { }

        internal void SendSleep() => OnSleep();

        internal void SendResume() => OnResume();
    }
}
