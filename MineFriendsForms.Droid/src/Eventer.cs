/*
 * Relays push-notification outcomes to subscribers through three events, each with a matching
 * trigger method. A trigger raises its event only when at least one handler is attached, so
 * calling it with no subscribers does nothing.
 */
using System;
namespace MineFriendsForms.Droid
{
    public class Eventer
    {
        public event OnRegisteredHandler OnDeviceRegistered;
        public delegate void OnRegisteredHandler(string registrationId);

        public event OnFriendRequestHandler OnFriendRequest;
        public delegate void OnFriendRequestHandler();

        public event OnLogonHandler OnLogon;
        public delegate void OnLogonHandler();

        public Eventer() {}

        /// <summary>
        /// GcmService passes an empty string here when registration fails or errors.
        /// </summary>
        public void DeviceRegistered(String registrationId) {
            if(OnDeviceRegistered != null) {
                OnDeviceRegistered(registrationId);
            }
        }

        public void Logon() {
            if(OnLogon != null) {
                OnLogon();
            }
        }

        public void FriendRequest() {
            if(OnFriendRequest != null) {
                OnFriendRequest();
            }
        }
    }
}
