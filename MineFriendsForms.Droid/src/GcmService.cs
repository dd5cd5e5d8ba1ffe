/*
 * Handles the Android push-notification lifecycle. Initialize builds an Azure Notification Hub
 * client, Register asks GCM for a registration with the receiver's sender IDs, and GCM then calls
 * back into this service. The callbacks pass the registration to the hub, turn incoming messages
 * into system notifications and report outcomes through Global.PushEvents. The hub sits in a
 * static field shared by every instance, so Initialize must run before Register or OnRegistered
 * skips the hub.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using MineFriendsPCL;

namespace MineFriendsForms.Droid
{
    [Service]
    public class GcmService : Gcm.Client.GcmServiceBase
    {
        /// <summary>
        /// Null until Initialize runs; the callbacks that use it check for null first.
        /// </summary>
        static WindowsAzure.Messaging.NotificationHub hub;

        //https://azure.microsoft.com/en-gb/documentation/articles/xamarin-Gcm-notifications-getting-started/
        //https://azure.microsoft.com/en-gb/documentation/articles/notification-hubs-cordova-android-notification/
        const string ConnectionString = "sb://pushhub-ns.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<LISTEN_KEY>";
        const string NotificationHubPath = "https://pushhub-ns.example/minefriendshub";
        const string HubName = "minefriendshub";
        const string ListenKey = "<LISTEN_KEY>";

        public static void Initialize(Context context) {
            // Builds a listen-only connection string from the namespace endpoint and ListenKey.
            string connectionString = WindowsAzure.Messaging.ConnectionString.CreateUsingSharedAccessKeyWithListenAccess(new Java.Net.URI("sb://pushhub-ns.example/"), ListenKey);
            hub = new WindowsAzure.Messaging.NotificationHub(HubName, connectionString, context);
        }
        public static void Register(Context Context) {
            Gcm.Client.GcmClient.Register(Context, GcmBroadcastReceiver.SENDER_IDS);
        }

        public GcmService()
            : base(GcmBroadcastReceiver.SENDER_IDS) {
        }

        protected override void OnRegistered(Context context, string registrationId) {
            // Stays empty unless hub registration succeeds, so listeners receive an empty id when
            // the hub is missing or Register throws.
            string _registrationId = string.Empty;
            if (hub != null) {
                try {
                    // The registration is tagged with the sender id and a per-user tag; for
                    // example, UserID 42 gives the tag "UserID42".
                    var tags = "UserID"+ Global.CurrentSettings.UserID.ToString();
                    var tagsList = new List<string> { Global.GoogleSenderId, tags };

                    hub.Register(registrationId, tagsList.ToArray());
                    _registrationId = registrationId;
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }
            }

            if(Global.PushEvents != null) {
                Global.PushEvents.DeviceRegistered(_registrationId);
            }
        }
        protected override void OnUnRegistered(Context context, string registrationId) {
            if (hub != null) {
                hub.Unregister();
            }
        }
        protected override void OnMessage(Context context, Intent intent) {
            if (intent != null && intent.Extras != null) {
                var keys = intent.Extras.KeySet();
                foreach (var key in keys) {
                    Console.WriteLine("Key: {0}, Value: {1}", key, intent.Extras.GetString(key));
                }

                // The "action" extra arrives as text and is converted to a number to compare with
                // FriendAction values.
                var action = Convert.ToInt16(intent.Extras.GetString("action"));
                var senderUUID = intent.Extras.GetString("uuid");

                var storage = new Storage();
                // The sender is looked up in local storage by the "uuid" extra; that friend's
                // settings later decide whether and how to notify.
                var friend = storage.LoadFriend(senderUUID);

                var toastMsg = string.Empty;

                if (action == (int)FriendAction.Accept) {
                    toastMsg = friend.IGN + " accepted your friend request!";

                    if (Global.PushEvents != null) {
                        Global.PushEvents.Logon();
                    }
                } else if (action == (int)FriendAction.Request) {
                    toastMsg = "Friend request from " + friend.IGN + "!";

                    if (Global.PushEvents != null) {
                        Global.PushEvents.FriendRequest();
                    }

                } else if (action == (int)FriendAction.Login) {
                    var ip = intent.Extras.GetString("ip");
                    // Drops the port suffix from the server address, e.g. "play.host:25565"
                    // becomes "play.host".
                    toastMsg = friend.IGN + " has logged onto " + ip.Replace(":25565",string.Empty);

                    if (Global.PushEvents != null) {
                        Global.PushEvents.Logon();
                    }
                }

                // Event listeners above are notified even when this friend has notifications off;
                // only the system notification is skipped.
                if(friend.Notifiations == false) { return; }

                var builder = new Android.App.Notification.Builder(this)
                     .SetContentTitle("MineFriends")
                     .SetContentText(toastMsg)
                     .SetSmallIcon(Resource.Drawable.icon_notification)
                     .SetAutoCancel(true);


                // Sound and vibration defaults are combined as flags; with neither enabled, no
                // defaults are applied.
                if (friend.Sound && friend.Vibrate) {
                    builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);
                } else if (friend.Sound) {
                    builder.SetDefaults(NotificationDefaults.Sound);
                } else if (friend.Vibrate) {
                    builder.SetDefaults(NotificationDefaults.Vibrate);
                }

                var waNotification = builder.Build();
                var waNotificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                // Using the friend's UserID as the notification id makes a newer message from the
                // same friend replace the earlier one.
                waNotificationManager.Notify(friend.UserID, waNotification);
            }
        }

        /// <summary>
        /// Listeners get an empty id, the same signal as a failed registration.
        /// </summary>
        protected override bool OnRecoverableError(Context context, string errorId) {
            if(Global.PushEvents != null) {
                Global.PushEvents.DeviceRegistered(string.Empty);
            }

            return true;
        }

        /// <summary>
        /// Unrecoverable errors report an empty id to listeners and log the error id.
        /// </summary>
        protected override void OnError(Context context, string errorId) {
            if(Global.PushEvents != null) {
                Global.PushEvents.DeviceRegistered(string.Empty);
            }
            Console.WriteLine(errorId);
        }
    }
}
