using MineFriendsPCL;
using Xamarin.Forms;

namespace MineFriendsForms
{
    public class App : Application
    {
        /// <summary>
        /// Static, so every caller shares one manager; it stays null until set.
        /// </summary>
        static ToDoItemManager todoItemManager;

        public App()
        {
            MainPage = new MainTabForm();
        }

        public static ToDoItemManager TodoManager
        {
            get
            {
                return todoItemManager;
            }
            set
            {
                todoItemManager = value;
            }
        }

        public static void SetTodoItemManager(ToDoItemManager todoItemManager)
        {
            TodoManager = todoItemManager;
        }

        protected override void OnStart()
        {
            Global.UpdateFriends = true;
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            Global.UpdateFriends = true;
        }
    }
}
