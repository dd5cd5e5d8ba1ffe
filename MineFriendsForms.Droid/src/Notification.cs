/*
 * RegisterUser builds the notification hub client before starting GCM registration, the order that
 * OnRegistered needs to reach the hub.
 */
using Android.App;
using Xamarin.Forms;

[assembly: Dependency(typeof(MineFriendsForms.Droid.Notification))]

namespace MineFriendsForms.Droid
{
    public class Notification : INotification
	{
        #region Public Methods

        public Notification(){}

        public void RegisterUser(string userId)
		{
            GcmService.Initialize(Android.App.Application.Context);
            GcmService.Register(Android.App.Application.Context);
		}
        #endregion
    }
}
