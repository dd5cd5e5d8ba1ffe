/*
 * Starting activity for the shared Xamarin.Forms app: it initializes Firebase and analytics, then
 * Forms, then the dialogs library, and finally loads App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Firebase;
using Firebase.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineFriendsForms.Droid
{
    [Activity(Label = "MineFriends", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsApplicationActivity
    {
        FirebaseAnalytics firebaseAnalytics;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            // Firebase must be initialized before the analytics instance is requested.
            FirebaseApp.InitializeApp(this);
            firebaseAnalytics = FirebaseAnalytics.GetInstance(this);

            Forms.Init(this, bundle);
            // The current activity is read from Forms.Context lazily, so this follows Forms.Init.
            Acr.UserDialogs.UserDialogs.Init(() => (Activity)Forms.Context); // every platform must do this

            LoadApplication(new App());
        }
    }
}
