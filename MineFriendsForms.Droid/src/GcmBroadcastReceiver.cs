using System;
using Android.App;
using Android.Content;
namespace MineFriendsForms.Droid
{
    //We need an intent filter to filter the Service
    [BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE },
                  Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK },
                  Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_LIBRARY_RETRY },
                  Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class GcmBroadcastReceiver : Gcm.Client.GcmBroadcastReceiverBase<GcmService>
    {
        //The SENDER_ID is your Google API Console App Project Number
        public static string[] SENDER_IDS = new string[] { Global.GoogleSenderId };
    }
}
