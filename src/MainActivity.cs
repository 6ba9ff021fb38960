using Android.App;
using Android.OS;
using Android.Support.V7.App;

namespace beldato
{
    [Activity(Label = "beldato", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);
        }

        public void RefreshByParticipated(string json, string hasParticipatedYear)
        {
        }
    }
}
