/*
 * Contract with a single call that registers a user by an ID string.
 */
namespace MineFriendsForms
{
	public interface INotification
	{
		void RegisterUser(string userId);
	}
}
