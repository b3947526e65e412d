/*
 * Receives Firebase instance ID token refresh events through the intent filter. It reads the
 * current token from FirebaseInstanceId, writes it to the debug log under the class tag and passes
 * it to SendRegistrationToServer.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;


namespace com.lorvetec.app
{

    // Register the service using intent-filter entries for the com.google.firebase.INSTANCE_ID_EVENT event.
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
        }
    }
}
