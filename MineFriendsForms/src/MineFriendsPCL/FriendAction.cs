namespace MineFriendsPCL
{
    /// <summary>
    /// A player's last action, as the service sends it and as a push's "action" carries it.
    /// </summary>
    public enum FriendAction
    {
        Request = 1,
        Accept = 2,
        Login = 3
    }
}
