// Stand-in for Google Play services base (Android.Gms.Common, .Common.Apis, Android.Gms.AppInvite):
// the availability check; Play services are installed on this device.
using System;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        static readonly GoogleApiAvailability instance = new GoogleApiAvailability();

        public static GoogleApiAvailability Instance
        {
            get { return instance; }
        }

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    // Keeps the namespace in the assembly's metadata so that `using Android.Gms.Common.Apis;`
    // compiles; the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Gms.AppInvite
{
    // Keeps the namespace in the assembly's metadata so that `using Android.Gms.AppInvite;`
    // compiles; the app takes nothing from it.
    internal static class NamespaceAnchor
    {
    }
}
