// Plain stand-in for the Android support libraries (v4 fragments and compat helpers, v7 AppCompat).
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager => new FragmentManager(this);
    }

    public class FragmentManager
    {
        internal readonly FragmentActivity Activity;

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Views.View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnStart()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class DialogFragment : Fragment
    {
        /// <summary>
        /// Runs OnCreate, OnCreateView and OnStart straight away within this call, whereas the
        /// Android class only commits a fragment transaction that runs them later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            OnCreate(null);
            View = OnCreateView(Activity.LayoutInflater, null, null);
            Device.Dialogs.Add(this);
            OnStart();
        }

        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    /// <summary>
    /// RequestPermissions never reports a result to any OnRequestPermissionsResult here, unlike
    /// Android, which delivers the user's answer later through that callback.
    /// </summary>
    public class ActivityCompat
    {
        // The device's user allows what is asked.
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => Device.Granted.UnionWith(permissions);
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V4.View
{
    public class ViewCompat
    {
        public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tint) => view.BackgroundTintList = tint;
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}
