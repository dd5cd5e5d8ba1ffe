namespace MineFriendsForms
{
    /// <summary>
    /// App holds one; nothing calls a member of it.
    /// </summary>
    public class ToDoItemManager
    {
    }
}
