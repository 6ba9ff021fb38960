// Plain stand-in for the Android framework and Java.Lang.Object: the types and members the app
// calls, keeping their state on the device of Device.cs. It is not the Android host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Java.Lang
{
    public class Object
    {
        readonly object value;

        public Object(object value = null)
        {
            this.value = value;
        }

        public override string ToString() => value?.ToString() ?? base.ToString();
    }
}

namespace Android
{
    public class Resource
    {
        public class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }

    public class Manifest
    {
        public class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute
    {
    }

    // Names the app's Resource class; LayoutInflater reads the layouts and ids from it.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int Argb;
        public static Color White => new Color { Argb = unchecked((int)0xFFFFFFFF) };
        /// <summary>
        /// Alpha is always forced to FF and only hex is read, unlike Android's parseColor, which
        /// keeps an alpha given as #AARRGGBB and also accepts names such as "red"; a name throws
        /// FormatException here.
        /// </summary>
        public static Color ParseColor(string color) => new Color { Argb = unchecked((int)(0xFF000000 | Convert.ToUInt32(color.TrimStart('#'), 16))) };
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public Color Color;
        public static ColorStateList ValueOf(Color color) => new ColorStateList { Color = color };
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }

    public class ConnectivityManager
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public string[] GetStringArray(string key) => values.TryGetValue(key, out var v) ? v as string[] : null;
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Clear();
        void Apply();
    }

    // A named preferences file under the device's data folder.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string path;
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();
        bool clear;

        public SharedPreferences(string name)
        {
            path = System.IO.Path.Combine(Device.DataFolder, "shared_prefs", name + ".json");
        }

        Dictionary<string, string> Load() => File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public string GetString(string key, string defValue) => Load().TryGetValue(key, out var v) ? v : defValue;
        /// <summary>
        /// Returns this same object, so every editor of one instance shares one pending set;
        /// Android gives a fresh editor on each Edit call.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Clear()
        {
            clear = true;
            return this;
        }

        /// <summary>
        /// Writes the file at once and on the calling thread, while Android's apply updates memory
        /// at once and writes to disk in the background.
        /// </summary>
        public void Apply()
        {
            var values = clear ? new Dictionary<string, string>() : Load();
            foreach (var p in pending)
            {
                values[p.Key] = p.Value;
            }
            pending.Clear();
            clear = false;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>
        /// Any other service name gives null here, whereas Android returns the matching system
        /// service.
        /// </summary>
        public object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;

        /// <summary>
        /// Only records the address of a view intent, whereas Android would start the matching
        /// activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView)
            {
                Device.Opened.Add(intent.Data.ToString());
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Receivers.Add((receiver, filter, this));
            return null;
        }

        /// <summary>
        /// A receiver that is not registered is silently ignored here, while Android throws
        /// IllegalArgumentException.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.Receivers.RemoveAll(r => r.Receiver == receiver);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public View ContentView { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public Window Window { get; } = new Window();
        public View CurrentFocus => Window.CurrentFocus;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        /// <summary>
        /// Calls OnDestroy at once and skips OnPause and OnStop, unlike Android, which finishes the
        /// activity later through its lifecycle.
        /// </summary>
        public void Finish()
        {
            if (Device.Activities.Remove(this))
            {
                OnDestroy();
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        // What the dialog shows, for the device's screen.
        public readonly ViewGroup Content = new ViewGroup();

        public void Show() => Device.Dialogs.Add(this);
        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        /// <summary>
        /// Each call adds another text view rather than replacing the title or message as Android
        /// does, and the same holds for SetButton.
        /// </summary>
        public void SetTitle(string title) => Content.AddView(new Android.Widget.TextView { Text = title });
        public void SetMessage(string message) => Content.AddView(new Android.Widget.TextView { Text = message });

        public void SetButton(string text, EventHandler handler)
        {
            var button = new Android.Widget.Button { Text = text };
            button.Click += (s, e) =>
            {
                handler(this, e);
                Dismiss();
            };
            Content.AddView(button);
        }

        public class Builder
        {
            readonly Context context;
            int layout;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetView(int layoutResId)
            {
                layout = layoutResId;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog();
                if (layout != 0)
                {
                    dialog.Content.AddView(new LayoutInflater(context).Inflate(layout, null, false));
                }
                return dialog;
            }
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public Color? Background { get; private set; }
        public ColorStateList BackgroundTintList { get; set; }
        public object WindowToken => this;
        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = color;
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// Returns false for a disabled view and true for an enabled one even with no handler;
        /// Android's performClick ignores Enabled and returns whether a click listener ran.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class ViewGroup : View
    {
        public readonly List<View> Children = new List<View>();

        public void AddView(View child) => Children.Add(child);

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class Window
    {
        /// <summary>
        /// Always null here, whereas Android returns the focused view of the window.
        /// </summary>
        public View CurrentFocus => null;
    }

    // Builds a view tree from the app's layout file that the id names.
    public class LayoutInflater
    {
        public LayoutInflater(Context context)
        {
        }

        /// <summary>
        /// Ignores root and attachToRoot and reads only the id and text attributes; a tag with no
        /// matching Android.Widget class becomes a plain ViewGroup.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var designer = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => (Assembly: a, Attribute: a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>()))
                .First(a => a.Attribute != null);
            var resourceType = designer.Assembly.GetType(designer.Attribute.FullName);
            string name = Name(resourceType.GetNestedType("Layout"), resource)
                ?? throw new InvalidOperationException("No layout with id " + resource);
            using (var stream = designer.Assembly.GetManifestResourceStream("layout/" + name)
                ?? throw new FileNotFoundException("Layout file missing: " + name))
            {
                return Build(XElement.Load(stream), resourceType.GetNestedType("Id"));
            }
        }

        static string Name(Type type, int id) => type.GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        static View Build(XElement element, Type ids)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup);
            var view = (View)Activator.CreateInstance(type);
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            }
            if (view is Android.Widget.TextView text)
            {
                text.Text = (string)element.Attribute(android + "text") ?? "";
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child, ids));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(object windowToken, int flags) => true;
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                bool changed = text != (value ?? "");
                text = value ?? "";
                if (changed)
                {
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class CheckBox : Button
    {
        bool isChecked;

        public event EventHandler CheckedChange;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                bool changed = isChecked != value;
                isChecked = value;
                if (changed)
                {
                    CheckedChange?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override bool PerformClick()
        {
            if (Enabled)
            {
                Checked = !Checked;
            }
            return base.PerformClick();
        }
    }

    public class LinearLayout : ViewGroup
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Does nothing here, whereas Android would refresh the views attached to the adapter.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly IList<T> objects;

        /// <summary>
        /// The layout id is ignored, and GetView always builds a fresh TextView from ToString
        /// without reusing convertView.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.objects = objects;
        }

        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.Object(objects[position]);
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView { Text = objects[position].ToString() };

        public void SetDropDownViewResource(int resource)
        {
        }
    }

    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                SelectedItemPosition = 0;
            }
        }

        public int SelectedItemPosition { get; private set; }
        public Java.Lang.Object SelectedItem => adapter != null && SelectedItemPosition < adapter.Count ? adapter.GetItem(SelectedItemPosition) : null;

        public Java.Lang.Object GetItemAtPosition(int position) => adapter.GetItem(position);

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Position = position, Id = adapter.GetItemId(position) });
        }

        public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position, Id = adapter.GetItemId(position) });

        public class ItemSelectedEventArgs : EventArgs
        {
            public int Position { get; set; }
            public long Id { get; set; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; set; }
            public long Id { get; set; }
        }
    }

    public class Spinner : AdapterView
    {
    }

    public class ListView : AdapterView
    {
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// The duration is ignored, and Show only records the text on the device instead of
        /// displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Device.Toasts.Add(text);
    }
}
