/*
 * Contract for returning the MD5 hash of an input string as a string.
 */
namespace MineFriendsForms
{
	public interface IMath
	{
		string MD5Hash(string input);
	}
}
