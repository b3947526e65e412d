/*
 * Carries a success flag and the originating Activity as EventArgs, both set by its constructor.
 */
using Android.App;
using System;

namespace com.lorvetec.app
{
    public class LoginFinishedEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public Activity Context;

        public LoginFinishedEventArgs(bool success, Activity context)
        {
            Success = success;
            Context = context;
        }
    }
}
