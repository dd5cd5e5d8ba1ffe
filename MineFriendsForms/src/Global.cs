using System.IO;
using MineFriendsPCL;
using Xamarin.Forms;

namespace MineFriendsForms
{
    /// <summary>
    /// State shared by the pages and the platform code.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Makes FriendsForm fetch the list on its next appearing.
        /// </summary>
        public static bool UpdateFriends;
        public static Settings CurrentSettings;
        public static Eventer PushEvents;
        public static PushNotifications Push = new PushNotifications();
        public const string BarBackgroundColor = "#4E8C2F";
        /// <summary>
        /// Friends allowed without the unlimited purchase.
        /// </summary>
        public const int AllowedFriends = 3;
        public const string GoogleSenderId = "<SENDER_ID>";

        public static ImageSource BytesToImageSource(byte[] bytes)
        {
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}
