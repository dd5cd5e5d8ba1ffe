/*
 * Contract for saving and loading Friend records, looked up by uuid, and the single Settings
 * object.
 */
namespace MineFriendsForms
{
	public interface IStorage
	{
        void SaveFriend(MineFriendsPCL.Friend friend);
        MineFriendsPCL.Friend LoadFriend(string uuid);
        void SaveSettings(MineFriendsPCL.Settings settings);
        MineFriendsPCL.Settings LoadSettings();
    }
}
