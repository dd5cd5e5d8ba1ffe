/*
 * Contract for checking and launching two companion apps with a host string, plus an app-version
 * query.
 */
namespace MineFriendsForms
{
	public interface ILaunchProcess
	{

		bool CanOpenMineChat();
		bool CanOpenMineChatLite();
		void OpenMineChat(string host);
		void OpenMineChatLite(string host);
        void OpenMineChatITunes();
        string GetAppVersion();
	}
}
