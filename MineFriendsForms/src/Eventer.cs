/*
 * Passes three notifications to subscribers through C# events: device registration with its id,
 * logon, and friend requests. Each event is raised by a matching public method.
 */
namespace MineFriendsForms
{
    public class Eventer
    {
        public delegate void OnRegisteredHandler(string registrationId);
        public event OnRegisteredHandler OnDeviceRegistered;

        public delegate void OnLogonHandler();
        public event OnLogonHandler OnLogon;

        public delegate void OnFriendRequestHandler();
        public event OnFriendRequestHandler OnFriendRequest;

        public void DeviceRegistered(string registrationId)
        {
            // With no subscribers, raising is a no-op rather than a NullReferenceException.
            if (OnDeviceRegistered != null)
                OnDeviceRegistered(registrationId);
        }

        public void Logon()
        {
            if (OnLogon != null)
                OnLogon();
        }

        public void FriendRequest()
        {
            if (OnFriendRequest != null)
                OnFriendRequest();
        }
    }
}
