// Stand-ins for Gcm.Client (registration answered later through the main looper, messages delivered by a host
// call), WindowsAzure.Messaging (a notification hub that prints what it records) and Firebase (analytics that
// does nothing).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidDevice;

namespace Gcm.Client
{
    public static class Constants
    {
        public const string PERMISSION_GCM_INTENTS = "@PACKAGE_NAME@.permission.C2D_MESSAGE";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
    }

    public abstract class GcmServiceBase : Service
    {
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract bool OnRecoverableError(Context context, string errorId);
        protected abstract void OnError(Context context, string errorId);

        /// <summary>
        /// The app's service, named by its GcmBroadcastReceiverBase.
        /// </summary>
        internal static GcmServiceBase Create()
        {
            var receiver = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(GcmBroadcastReceiverBase<>));
            return (GcmServiceBase)Activator.CreateInstance(receiver.BaseType.GetGenericArguments()[0]);
        }

        internal void Registered(Context context, string registrationId)
        {
            OnRegistered(context, registrationId);
        }

        internal void Message(Context context, Intent intent)
        {
            OnMessage(context, intent);
        }
    }

    public abstract class GcmBroadcastReceiverBase<T> where T : GcmServiceBase
    {
    }

    public static class GcmClient
    {
        public static void Register(Context context, params string[] senderIds)
        {
            // The sender ids are ignored and a made-up id is created locally, whereas Gcm.Client
            // registers with Google's GCM servers to obtain one.
            Phone.Post(() => GcmServiceBase.Create().Registered(context, "gcm-" + Guid.NewGuid().ToString("N")));
        }
    }
}

namespace WindowsAzure.Messaging
{
    public static class ConnectionString
    {
        public static string CreateUsingSharedAccessKeyWithListenAccess(Java.Net.URI endPoint, string accessSecret)
        {
            return "Endpoint=" + endPoint + ";SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=" + accessSecret;
        }
    }

    public class NotificationHub : Java.Lang.Object
    {
        readonly string hubName;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            hubName = notificationHubPath;
        }

        public void Register(string registrationId, params string[] tags)
        {
            // This only prints, whereas the Azure library sends the registration to the
            // notification hub.
            Console.WriteLine("[hub] " + hubName + " register " + registrationId + " tags=[" + string.Join(", ", tags) + "]");
        }

        public void Unregister()
        {
            Console.WriteLine("[hub] " + hubName + " unregister");
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Context context)
        {
            return new FirebaseAnalytics();
        }
    }
}
