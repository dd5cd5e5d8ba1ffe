/*
 * Contract for device services: play a sound, vibrate, and report the model and app version.
 */
namespace MineFriendsForms
{
	public interface IDevice
	{
		void Sound();
		void Vibrate();
		string Model();
        string AppVersionName();
	}
}
