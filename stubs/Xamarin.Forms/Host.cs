// Stand-in for Xamarin.Forms: the platform's side (UI thread, dialogs answered by the host, shown pages, view tree).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Dialog
    {
        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Kind;
        public string Title;
        public string Message;
        public string[] Buttons;
        public bool IsOpen;

        public Task<string> Result => answer.Task;

        public void Answer(string button)
        {
            IsOpen = false;
            answer.TrySetResult(button);
        }
    }

    public static class Host
    {
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<Dialog> log = new List<Dialog>();
        static readonly List<Exception> errors = new List<Exception>();
        static readonly object gate = new object();
        static Thread thread;

        public static event Action<Dialog> DialogShown;
        public static event Action<Page> PageShown;

        public static List<Page> Popups { get; } = new List<Page>();
        public static bool IsUiThread => Thread.CurrentThread == thread;

        public static IReadOnlyList<Dialog> Log
        {
            get
            {
                lock (gate)
                    return log.ToList();
            }
        }

        public static IReadOnlyList<Exception> Errors
        {
            get
            {
                lock (gate)
                    return errors.ToList();
            }
        }

        public static void Start()
        {
            lock (gate)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                thread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    lock (gate)
                        errors.Add(e);
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }

        public static void Post(Action action)
        {
            Start();
            queue.Add(action);
        }

        public static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            if (IsUiThread)
                return func();
            var result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public static Task RunAsync(Func<Task> func)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await func();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Dialog Show(string kind, string title, string message, params string[] buttons)
        {
            var dialog = new Dialog { Kind = kind, Title = title, Message = message, Buttons = buttons ?? new string[0], IsOpen = kind != "toast" && kind != "loading" };
            lock (gate)
                log.Add(dialog);
            DialogShown?.Invoke(dialog);
            return dialog;
        }

        public static void Clear()
        {
            lock (gate)
            {
                log.Clear();
                errors.Clear();
            }
        }

        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                return Popups.LastOrDefault() ?? Page.Unwrap(app?.ModalPages.LastOrDefault() ?? app?.MainPage);
            }
        }

        public static IEnumerable<Element> Descendants(Element root)
        {
            if (thread != null && !IsUiThread)
                return Run(() => Descendants(root));
            var found = new List<Element>();
            Collect(root, found);
            return found;
        }

        internal static void Collect(Element element, List<Element> found)
        {
            foreach (var child in element.VisualChildren.ToList())
            {
                found.Add(child);
                Collect(child, found);
            }
        }

        internal static void OnPageShown(Page page)
        {
            PageShown?.Invoke(page);
        }
    }
}
