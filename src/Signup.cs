/*
 * Declares plain data carriers: event arguments that report a signup's outcome and the activity it
 * ran in, and Field, which describes one signup field and its names in Parse and Facebook.
 */
using System;
using Android.Content;
using Android.Util;

using Java.Security;
using Java.Net;
using LorveTec.Core;
using Parse;

using Android.App;
using Android.OS;

using Android.Widget;
using Android.Views.InputMethods;
using Java.Lang;
using Android.Text.Method;
using Android.Text;
using Android.Content.PM;
using Android.Graphics;
using Xamarin.Facebook.Login;
using Manifest = Android.Manifest;
using Xamarin.Facebook;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Share.Model;

namespace com.lorvetec.app
{
	public class SignupFinishedEventArgs : EventArgs
	{
		public SignupFinishedEventArgs(bool success, Activity context) {
			Success = success;
			Context = context;
			// CallFromLogin starts false; only its setter changes it.
			CallFromLogin = false;
		}

		public bool Success {get;set;}
		public Activity Context;

		public bool CallFromLogin { set; get; }
	}

	public class Field
	{
		public string key;
		public bool hasUI;
		public bool capture;
		public bool mandatory;
		public string mappingParse;
		public string mappingFacebook;

		public Field()
		{
		}
	}
}
