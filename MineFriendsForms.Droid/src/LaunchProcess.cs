/*
 * Gives shared code Android app-launch checks through the Xamarin.Forms DependencyService. The
 * presence checks ask the PackageManager for a fixed package name and count any exception, such as
 * the one thrown for a package that isn't installed, as absent. The open methods fetch that
 * package's launch intent and start it with the server address in a "host" extra. They do nothing
 * when the package has no launch intent.
 */
using System;
using Android.Content.PM;
using MineFriendsPCL;
using Xamarin.Forms;

[assembly: Dependency(typeof(MineFriendsForms.Droid.LaunchProcess))]

namespace MineFriendsForms.Droid
{
    internal class LaunchProcess : ILaunchProcess
    {
        #region App Exists

        public bool CanOpenMineChat()
        {
            var ctx = Forms.Context;
            PackageInfo pkgInfo = null;
            try
            {
                pkgInfo = ctx.PackageManager.GetPackageInfo("com.velrinix.minechat", 0);
            }catch(Exception){}
            return pkgInfo != null;
        }

        public bool CanOpenMineChatLite()
        {
            var ctx = Forms.Context;
            PackageInfo pkgInfo = null;
            try
            {
                pkgInfo = ctx.PackageManager.GetPackageInfo("com.velrinix.minechatlite", 0);
            }
            catch (Exception) { }
            return pkgInfo != null;
        }

        #endregion

        #region App Versions

        public string GetAppVersion()
        {
            return string.Empty;
        }

        #endregion

        #region Open App

        public void OpenMineChat(string host)
        {
            var ctx = Forms.Context;
            var intent = ctx.PackageManager.GetLaunchIntentForPackage("com.velrinix.minechat");
            if (intent != null)
            {
                // Only the full variant's intent becomes a plain-text SEND action; the lite
                // variant gets just the extra.
                intent.SetAction("android.intent.action.SEND");
                intent.SetType("text/plain");
                intent.PutExtra("host", host);
                ctx.StartActivity(intent);
            }
        }

        public void OpenMineChatITunes()
        {
        }

        public void OpenMineChatLite(string host)
        {
            var ctx = Forms.Context;
            var intent = ctx.PackageManager.GetLaunchIntentForPackage("com.velrinix.minechatlite");
            if (intent != null)
            {
                intent.PutExtra("host", host);
                ctx.StartActivity(intent);
            }
        }
        #endregion
    }
}
