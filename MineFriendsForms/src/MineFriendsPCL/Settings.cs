namespace MineFriendsPCL
{
    /// <summary>
    /// The verified player's account, stored on the phone and sent to the MineFriends service.
    /// </summary>
    public class Settings
    {
        public int UserID { get; set; }
        public string IGN { get; set; }
        public string UUID { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The skin PNG as Base64.
        /// </summary>
        public string Skin { get; set; }
        public bool Hidden { get; set; }
        public bool Notifications { get; set; }
        public bool UnlimitedFriends { get; set; }
    }
}
