/*
 * Checks for a network connection and shows a Danish alert saying there is no internet.
 */
using Android.App;
using Android.Content;
using beldato.Data;
using Plugin.Connectivity;

namespace beldato.Helpers
{
    public class ConnectivityLogic
    {
        public static bool IsOnline(bool? requireInternet = null)
        {
            bool hasConnection = CrossConnectivity.Current.IsConnected;

            // With null or false, only the plugin's connection flag counts. With true, the result
            // comes from DataLayer alone, whatever the flag says.
            if (requireInternet != true) return hasConnection;

            return DataLayer.IsOnline();
        }
        
        public static void ShowWarning(Context context)
        {
            AlertDialog alertDialog = new AlertDialog.Builder(context).Create();
            alertDialog.SetTitle("Bemærk");
            alertDialog.SetMessage("Du har ingen internetforbindelse i øjeblikket, prøv igen senere.");
            // The handler is empty, so the button only closes the dialog.
            alertDialog.SetButton("OK", (s, ev) =>
            {
            });

            alertDialog.Show();
        }
    }
}
