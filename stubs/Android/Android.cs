// Stand-in for Mono.Android's Android.App, Android.Content, Android.Content.PM, Android.OS and Android.Telephony,
// with the members the app calls. What the phone shows or does (notifications, vibrations, started activities)
// is printed to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public static class Application
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle bundle)
        {
        }

        internal void Create()
        {
            OnCreate(null);
        }
    }

    public class Service : Context
    {
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal NotificationDefaults Defaults;

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            /// <summary>
            /// The icon is ignored, unlike Android, which shows it in the status bar.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            /// <summary>
            /// Ignored; on Android an auto-cancel notification is removed when tapped, and nothing
            /// can be tapped here.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetDefaults(NotificationDefaults defaults)
            {
                notification.Defaults = defaults;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Each call only prints, unlike Android, where a second Notify with the same id replaces
        /// the notification already shown.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Console.WriteLine("[notification] id=" + id + " " + notification.Title + ": " + notification.Text + " defaults=" + notification.Defaults);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[] Categories { get; set; }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        public const string NotificationService = "notification";

        public PackageManager PackageManager { get { return PackageManager.Device; } }
        public string PackageName { get { return PackageManager.Device.Package; } }

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == VibratorService ? new Vibrator() : name == NotificationService ? new Android.App.NotificationManager() : null;
        }

        /// <summary>
        /// Prints the intent and starts nothing; Android throws ActivityNotFoundException when no
        /// app handles the intent, which never happens here.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("[activity] start " + intent.Package + " action=" + intent.Action + " type=" + intent.Type
                + " extras=" + string.Join(",", intent.Extras?.KeySet().Select(k => k + "=" + intent.Extras.GetString(k)) ?? new string[0]));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        public string Package { get; internal set; }
        public string Action { get; private set; }
        public string Type { get; private set; }
        public Bundle Extras { get; internal set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras = Extras ?? new Bundle();
            Extras.PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// The device's packages: the app's own, with the versionName of its manifest, and those installed by a
    /// host call.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Device = new PackageManager();
        internal readonly Dictionary<string, string> Installed = new Dictionary<string, string>();
        internal string Package;

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (!Installed.ContainsKey(packageName))
                throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionName = Installed[packageName] };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            return Installed.ContainsKey(packageName) ? new Intent { Package = packageName } : null;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet()
        {
            return values.Keys;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }

    public static class Build
    {
        /// <summary>
        /// Fixed values, not read from any device.
        /// </summary>
        public static string Manufacturer { get { return "Stand-in"; } }
        public static string Model { get { return "Device"; } }
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds)
        {
            Console.WriteLine("[vibrate] " + milliseconds + " ms");
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}
