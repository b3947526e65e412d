// Shared by the stand-ins whose real libraries use the network (Parse, Facebook, Facebook ads):
// the phone's connectivity, which follows the device's online/offline switch.
using Android.App;
using Android.Content;
using Android.Net;

internal static class Network
{
    public static bool IsOnline
    {
        get
        {
            Context context = Application.Context;
            return context == null || ((ConnectivityManager)context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo != null;
        }
    }
}
