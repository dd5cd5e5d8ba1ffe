using System;

namespace MineFriendsPCL
{
    public class Friend
    {
        public int UserID { get; set; }
        public int UserFriendID { get; set; }
        public string UUID { get; set; }
        public string IGN { get; set; }
        /// <summary>
        /// The 50x50 face as Base64 PNG.
        /// </summary>
        public string SkinBytes { get; set; }
        public DateTime? LastUpdate { get; set; }
        public FriendAction Action { get; set; }
        public DateTime? ActionTime { get; set; }
        public string IP { get; set; }
        public bool Notifiations { get; set; }
        public bool Sound { get; set; }
        public bool Vibrate { get; set; }

        /// <summary>
        /// The server address as shown: the default port ":25565" is left off, and a friend with no
        /// address gets string.Empty.
        /// </summary>
        public string DiplayIP
        {
            get { return string.IsNullOrEmpty(IP) ? string.Empty : IP.Replace(":25565", string.Empty); }
        }
    }
}
