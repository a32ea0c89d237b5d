// Stand-in for the phone that runs the app: Android's part of the start, the main thread with its own
// SynchronizationContext (as Android's main looper), the screen, and the user's touches. stubs/Phone and the tests drive it.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Devices
{
    public static class Phone
    {
        static MainLooper looper;
        static readonly ConcurrentQueue<(string Title, string Message)> alerts = new();

        public static double ScreenWidth { get; set; } = 400;
        public static double ScreenHeight { get; set; } = 800;
        public static bool PermissionsGranted { get; set; } = true;
        // Essentials permissions refused by name (e.g. "Bluetooth") while the others are granted
        public static HashSet<string> RefusedPermissions { get; } = new();
        public static Location Location { get; set; }

        public static IReadOnlyCollection<(string Title, string Message)> Alerts => alerts;

        // Tells the host of each alert and of each exception that nothing in the app caught.
        public static event Action<string, string> AlertShown;
        public static event Action<Exception> Unhandled;

        // Android's part: writes the settings into Preferences, creates the [Application] class and calls its OnCreate,
        // then starts the MainLauncher [Activity], which shows Application.Current.MainPage.
        public static void Start(Assembly app, IEnumerable<KeyValuePair<string, string>> settings)
        {
            Stop();
            Preferences.Clear();
            SecureStorage.RemoveAll();
            alerts.Clear();
            foreach (var setting in settings)
                Preferences.Set(setting.Key, setting.Value);
            looper = new MainLooper();
            Invoke(() =>
            {
                var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<Android.App.ApplicationAttribute>() != null);
                var activityType = app.GetTypes().Single(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
                var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                ((Android.App.Activity)Activator.CreateInstance(activityType)).Create();
            });
        }

        // The app closes: its page disappears and the main thread ends.
        public static void Stop()
        {
            if (looper == null)
                return;
            Invoke(() => CurrentPage?.SendDisappearing());
            looper.Quit();
            looper = null;
        }

        internal static void ShowWindow(Page page)
        {
            if (page is Shell shell)
                shell.Show();
            else
                page?.SendAppearing();
        }

        internal static void ShowAlert(string title, string message)
        {
            alerts.Enqueue((title, message));
            AlertShown?.Invoke(title, message);
        }

        internal static void Report(Exception e) => Unhandled?.Invoke(e);

        public static Page CurrentPage => Controls.Application.Current?.MainPage is Shell shell ? shell.CurrentPage : Controls.Application.Current?.MainPage;

        // Runs on the main thread and waits for the synchronous part to end.
        public static T Invoke<T>(Func<T> action) => looper.Invoke(action);

        public static void Invoke(Action action) => looper.Invoke(() => { action(); return 0; });

        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        // Each visible element on a line, indented: type, x:Name, text or placeholder, [disabled], TranslationY.
        public static string Screen() => Invoke(() =>
        {
            var text = new StringBuilder();
            var page = CurrentPage;
            text.AppendLine($"[{page.GetType().Name}]{(string.IsNullOrEmpty(page.Title) ? "" : " " + page.Title)}");
            foreach (var child in page.LogicalChildren)
                Describe(child, 1, text);
            return text.ToString();
        });

        public static string Flyout() => Invoke(() =>
        {
            var shell = Shell.Current;
            if (shell == null || Shell.GetFlyoutBehavior(CurrentPage) == FlyoutBehavior.Disabled)
                return "(flyout disabled)" + Environment.NewLine;
            var text = new StringBuilder();
            if (shell.FlyoutHeader is Element header)
                Describe(header, 0, text);
            foreach (var item in shell.Items.Where(i => i.FlyoutItemIsVisible && !"False".Equals(i.GetAttached("FlyoutItem.IsVisible"))))
                text.AppendLine($"> {item.Title} ({item.Route})");
            return text.ToString();
        });

        public static void Type(string name, string text) => Invoke(() =>
        {
            var entry = Visible(CurrentPage).OfType<Entry>().FirstOrDefault(e => e.StyleId == name || e.Placeholder == name || e == Field(CurrentPage, name))
                ?? throw new InvalidOperationException($"no entry {name}");
            entry.Text = text;
        });

        // Clicks the enabled button with that text or name, else fires the tap gesture of the innermost element
        // holding a label with that text (on the page, then in the flyout header).
        public static void Tap(string text) => Invoke(() =>
        {
            var page = CurrentPage;
            var button = Visible(page).OfType<Button>().FirstOrDefault(b => b.IsEnabled && (b.Text == text || b.StyleId == text || b == Field(page, text)));
            if (button != null)
            {
                button.SendClicked();
                return;
            }
            var roots = new List<Element> { page };
            if (Shell.Current?.FlyoutHeader is Element header && Shell.GetFlyoutBehavior(page) != FlyoutBehavior.Disabled)
                roots.Add(header);
            foreach (var root in roots)
            {
                var label = Visible(root).OfType<Label>().FirstOrDefault(l => l.Text == text);
                for (Element e = label; e != null; e = e.Parent)
                {
                    if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
                    {
                        tap.SendTapped(view);
                        return;
                    }
                }
            }
            throw new InvalidOperationException($"nothing to tap: {text}");
        });

        public static void Drag(double dy) => Invoke(() =>
        {
            var view = Visible(CurrentPage).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any())
                ?? throw new InvalidOperationException("no pan gesture on this page");
            var pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            pan.SendPan(view, GestureStatus.Started, 0);
            // The whole distance comes in one Running update with no horizontal part, whereas a
            // real drag reports many Running updates as the finger moves.
            pan.SendPan(view, GestureStatus.Running, dy);
            pan.SendPan(view, GestureStatus.Completed, dy);
        });

        // The device's back button: the page may keep it, else the pushed page is popped.
        public static void Back() => Invoke(() =>
        {
            if (!CurrentPage.SendBackButtonPressed())
                Shell.Current?.Pop();
        });

        public static void Go(string route) => Invoke(() => { Shell.Current.GoToAsync("//" + route); });

        // The app goes to the background and comes back.
        public static void Resume() => Invoke(() =>
        {
            Controls.Application.Current.SendSleep();
            Controls.Application.Current.SendResume();
        });

        // A control that the page keeps in a field of that name (pages that build their controls in code).
        static object Field(Page page, string name) =>
            page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(page);

        static IEnumerable<Element> Visible(Element root)
        {
            if (root is VisualElement { IsVisible: false })
                yield break;
            yield return root;
            foreach (var child in root.LogicalChildren)
                foreach (var e in Visible(child))
                    yield return e;
        }

        static void Describe(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            var line = new StringBuilder(new string(' ', depth * 2)).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.StyleId))
                line.Append(" #").Append(element.StyleId);
            var shown = element switch
            {
                Label label => label.Text,
                Button button => button.Text,
                Entry { IsPassword: true } entry when !string.IsNullOrEmpty(entry.Text) => new string('•', entry.Text.Length),
                Entry entry => string.IsNullOrEmpty(entry.Text) ? (string.IsNullOrEmpty(entry.Placeholder) ? null : $"({entry.Placeholder})") : entry.Text,
                _ => null,
            };
            if (shown != null)
                line.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
            if (element is VisualElement visual)
            {
                if (!visual.IsEnabled)
                    line.Append(" [disabled]");
                if (visual.TranslationY != 0)
                    line.Append(" TranslationY=").Append(visual.TranslationY);
            }
            text.AppendLine(line.ToString());
            foreach (var child in element.LogicalChildren)
                Describe(child, depth + 1, text);
        }

        sealed class MainLooper : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
            readonly Thread thread;

            public MainLooper()
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        // An exception escaping a queued callback is only reported and the loop
                        // goes on, whereas on Android an uncaught exception on the main thread
                        // ends the app.
                        Report(e);
                    }
                }
            }

            /// <summary>
            /// Work goes to this one main thread in order, unlike the base SynchronizationContext,
            /// which posts to the thread pool; once Quit has run, BlockingCollection.Add throws and
            /// the posted work is dropped.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    queue.Add((d, state));
                }
                catch (InvalidOperationException)
                {
                    // The app has closed.
                }
            }

            /// <summary>
            /// Runs d on the main thread and blocks until it ends, unlike the base
            /// SynchronizationContext, which calls it at once on the caller's thread; called from
            /// the main thread itself, it runs inline.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

            /// <summary>
            /// Every copy is this same instance and so still posts to the same main thread, whereas
            /// the base class returns a new plain SynchronizationContext.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;

            public T Invoke<T>(Func<T> action)
            {
                if (Thread.CurrentThread == thread)
                    return action();
                var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                Post(_ =>
                {
                    try
                    {
                        done.SetResult(action());
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                }, null);
                return done.Task.WaitAsync(TimeSpan.FromSeconds(60)).GetAwaiter().GetResult();
            }

            public void Quit() => queue.CompleteAdding();
        }
    }
}
