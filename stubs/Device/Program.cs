// The device's part of starting the app: gives the app a data folder, starts the activity marked
// MainLauncher (or one named on the command line, with string extras, as an intent starts it) and
// prints the screen after each command read from standard input.
// Usage: Device DATAFOLDER [ACTIVITY [NAME=VALUE ...]]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Plugin.Geolocator.Abstractions;

static class Program
{
    static readonly Dictionary<int, string> IdNames = typeof(beldato.Resource.Id).GetFields().ToDictionary(f => (int)f.GetValue(null), f => f.Name);
    static int toastsShown;
    static int openedShown;

    static void Main(string[] args)
    {
        Device.Reset(args[0]);
        var activities = typeof(beldato.Resource).Assembly.GetTypes().Where(t => t.GetCustomAttribute<ActivityAttribute>() != null);
        var type = args.Length > 1 ? activities.First(t => t.Name == args[1]) : activities.First(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
        var intent = new Intent();
        foreach (var extra in args.Skip(2).Select(a => a.Split('=', 2)))
        {
            intent.PutExtra(extra[0], extra[1]);
        }
        Do(() => Device.Start(type, intent));
        Console.WriteLine("Commands: type VIEW TEXT | tap VIEW | pick VIEW POSITION | network on|off | gps LAT LON | back | start | quit");
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            Do(() => Command(words, type, intent));
        }
    }

    static void Do(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.WriteLine("! " + e.GetBaseException().Message);
        }
        Print();
    }

    static void Command(string[] words, Type type, Intent intent)
    {
        switch (words[0])
        {
            case "type":
                Device.Run(() => ((TextView)Find(words[1])).Text = words.Length > 2 ? words[2] : "");
                break;
            case "tap":
                Device.Run(() => Find(words[1]).PerformClick());
                break;
            case "pick":
                var adapterView = (AdapterView)Find(words[1]);
                int position = int.Parse(words[2]);
                Device.Run(() =>
                {
                    if (adapterView is ListView list)
                    {
                        list.PerformItemClick(position);
                    }
                    else
                    {
                        adapterView.SetSelection(position);
                    }
                });
                break;
            case "network":
                Device.SetNetwork(words[1] == "on");
                break;
            case "gps":
                var numbers = (words[1] + " " + words[2]).Split(' ');
                Device.Position = new Position { Latitude = double.Parse(numbers[0]), Longitude = double.Parse(numbers[1]) };
                break;
            case "back":
                Device.Back();
                break;
            case "start":
                Device.Start(type, intent);
                break;
            default:
                Console.WriteLine("? " + words[0]);
                break;
        }
    }

    static object Top => Device.Dialogs.LastOrDefault() ?? Device.Activities.LastOrDefault();

    static View Screen => Top is Dialog dialog ? dialog.Content : Top is Android.Support.V4.App.DialogFragment fragment ? fragment.View : (Top as Activity)?.ContentView;

    // A view by its id's name, or else by its text.
    static View Find(string name)
    {
        var views = All(Screen).ToList();
        return views.FirstOrDefault(v => IdNames.TryGetValue(v.Id, out var n) && n == name)
            ?? views.FirstOrDefault(v => (v as TextView)?.Text == name)
            ?? throw new ArgumentException("No view " + name);
    }

    static IEnumerable<View> All(View view) => view == null ? Enumerable.Empty<View>() : new[] { view }.Concat((view as ViewGroup)?.Children.SelectMany(All) ?? Enumerable.Empty<View>());

    static void Print()
    {
        Console.WriteLine("==== " + (Top?.GetType().Name ?? "(home screen)"));
        foreach (var view in All(Screen))
        {
            string name = IdNames.TryGetValue(view.Id, out var n) ? n : "";
            string label = view is EditText ? name + " _: " : name == "" ? "" : name + ": ";
            string state = view.Enabled ? "" : " (disabled)";
            if (view is CheckBox box)
            {
                Console.WriteLine($"  [{(box.Checked ? "x" : " ")}] {name} {box.Text}{state}");
            }
            else if (view is Spinner spinner)
            {
                Console.WriteLine($"  {name}: <{spinner.SelectedItem}> of {spinner.Adapter?.Count ?? 0}{state}");
            }
            else if (view is ListView list)
            {
                Console.WriteLine($"  {name}: {list.Adapter?.Count ?? 0} rows");
                for (int i = 0; i < (list.Adapter?.Count ?? 0); i++)
                {
                    var texts = All(list.Adapter.GetView(i, null, list)).OfType<TextView>().Select(t => t.Text).Where(t => t != "");
                    Console.WriteLine($"    {i}: {string.Join(" | ", texts)}");
                }
            }
            else if (view is Button button)
            {
                Console.WriteLine($"  [{button.Text}] {name}{state}");
            }
            else if (view is TextView text)
            {
                Console.WriteLine($"  {label}{text.Text}{state}");
            }
        }
        foreach (var toast in Device.Toasts.Skip(toastsShown))
        {
            Console.WriteLine("  toast: " + toast.Replace("\n", " "));
        }
        foreach (var opened in Device.Opened.Skip(openedShown))
        {
            Console.WriteLine("  opened: " + opened);
        }
        toastsShown = Device.Toasts.Count;
        openedShown = Device.Opened.Count;
    }
}
