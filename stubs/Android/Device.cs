// Stand-in for the device: its data folder, network, location permission and GPS position, the
// activities and dialogs on screen, the toasts and opened addresses, and the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Plugin.Geolocator.Abstractions;

namespace Android
{
    public static class Device
    {
        public static bool Connected = true;
        public static Position Position;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Opened = new List<string>();
        public static readonly List<Activity> Activities = new List<Activity>();
        // Dialog or DialogFragment, the top one last.
        public static readonly List<object> Dialogs = new List<object>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static readonly MainThread Main = new MainThread();

        // A new device with its data folder; the app's files there are kept.
        public static void Reset(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataFolder));
            Connected = true;
            Position = null;
            Granted.Clear();
            Toasts.Clear();
            Opened.Clear();
            Activities.Clear();
            Dialogs.Clear();
            Receivers.Clear();
        }

        public static string DataFolder => Environment.GetEnvironmentVariable("HOME");

        public static Activity Start(Type type, Intent intent = null)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent ?? new Intent();
            Activities.Add(activity);
            // Only OnCreate runs, with a null bundle; Android then also calls OnStart and
            // OnResume.
            Run(() => activity.OnCreate(null));
            return activity;
        }

        public static void SetNetwork(bool connected)
        {
            Connected = connected;
            Run(() =>
            {
                foreach (var r in Receivers.ToArray())
                {
                    if (r.Filter.Action == ConnectivityManager.ConnectivityAction)
                    {
                        r.Receiver.OnReceive(r.Context, new Intent(ConnectivityManager.ConnectivityAction));
                    }
                }
            });
        }

        public static void Back()
        {
            Run(() =>
            {
                if (Dialogs.Count > 0)
                {
                    var top = Dialogs[Dialogs.Count - 1];
                    (top as Dialog)?.Dismiss();
                    (top as Android.Support.V4.App.DialogFragment)?.Dismiss();
                }
                else if (Activities.Count > 0)
                {
                    Activities[Activities.Count - 1].Finish();
                }
            });
        }

        // Runs the action on the main thread, then what it posted back there, until the async
        // handlers and background tasks it started have finished.
        public static void Run(Action action)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Main);
            try
            {
                Main.Execute(action);
                while (Volatile.Read(ref Main.Pending) > 0 || Main.Queue.Count > 0)
                {
                    if (Main.Queue.TryTake(out var next, 10))
                    {
                        Main.Execute(next);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        class MainThread : SynchronizationContext
        {
            internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            internal int Pending;
            readonly TaskScheduler background;

            public MainThread()
            {
                background = new Background(this);
            }

            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref Pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref Pending);

            // Task.Factory.StartNew inside the action goes to the counted background scheduler.
            internal void Execute(Action action)
            {
                var task = new Task(action);
                task.RunSynchronously(background);
                task.GetAwaiter().GetResult();
            }

            class Background : TaskScheduler
            {
                readonly MainThread main;

                public Background(MainThread main)
                {
                    this.main = main;
                }

                protected override void QueueTask(Task task)
                {
                    Interlocked.Increment(ref main.Pending);
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        TryExecuteTask(task);
                        Interlocked.Decrement(ref main.Pending);
                    });
                }

                protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
                protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
            }
        }
    }
}
