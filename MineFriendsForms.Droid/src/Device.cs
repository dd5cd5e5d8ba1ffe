/*
 * Supplies Android device queries and feedback to shared code, registered with the Xamarin.Forms
 * DependencyService through the assembly attribute.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Xamarin.Forms;

[assembly: Dependency(typeof(MineFriendsForms.Droid.Device))]

namespace MineFriendsForms.Droid
{
	public class Device : Java.Lang.Object, IDevice
	{
		public void Sound()
		{
		}

		public void Vibrate()
		{			
			var vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService);
			// Vibrates for 100 milliseconds.
			vibrator.Vibrate(100);
		}

        public string AppVersionName() {
            var ctx = Forms.Context;
            return ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionName;
        }

        public string Model()
        {
            try
            {
                // Produces a lowercased "manufacturer model" string; any exception falls back to
                // the fixed text "Android".
                return Build.Manufacturer.ToLower() + " " + Build.Model.ToLower();
            }
            catch (Exception)
            {
                return "Android";
            }
        }
	}
}
