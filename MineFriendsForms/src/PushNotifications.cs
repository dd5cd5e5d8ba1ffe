/*
 * PushArrived raises OnPushArrived for subscribers and does nothing when none are attached.
 */
namespace MineFriendsForms
{
	public class PushNotifications
	{
        public delegate void PushArrivedHandler();

        public event PushArrivedHandler OnPushArrived;

        public void PushArrived()
        {
            if (OnPushArrived != null)
            {
                OnPushArrived();
            }
        }
    }
}
