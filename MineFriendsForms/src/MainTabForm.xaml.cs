/*
 * Builds the main tabbed page: it loads the XAML, registers the stored user for notifications when
 * saved settings exist, and then adds Friends, Requests and Settings tabs that share the same bar
 * styling.
 */
using MineFriendsForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineFriendsForms
{
    public partial class MainTabForm : TabbedPage
    {
        public MainTabForm ()
		{
			InitializeComponent ();

			var settings = DependencyService.Get<IStorage>().LoadSettings();
			// When no settings have been saved yet, notification registration is skipped;
			// otherwise the tag is "UserID" followed by the stored id, such as "UserID42".
			if (settings != null)
			{
				DependencyService.Get<INotification>().RegisterUser("UserID" + settings.UserID);
			}

			Title = "Friends";

			// Each form sits in its own NavigationPage, so pages pushed from one tab stay inside
			// that tab.
			Children.Add(new NavigationPage(new FriendsForm())
			{
				BarTextColor = Color.White,
				Icon = new FileImageSource() { File = "man.png" },
				Title = "Friends",
				BarBackgroundColor = Color.FromHex(Global.BarBackgroundColor)
			});
			//Secondary tab creation looks exactly same with different elementName and title
			Children.Add(new NavigationPage(new RequestsForm())
			{
				BarTextColor = Color.White,
				Icon = new FileImageSource() { File = "requests.png" },
				Title = "Requests",
				BarBackgroundColor = Color.FromHex(Global.BarBackgroundColor)
			});
			Children.Add(new NavigationPage(new SettingsForm())
			{
				BarTextColor = Color.White,
				Icon = new FileImageSource() { File = "gear.png" },
				Title = "Settings",
				BarBackgroundColor = Color.FromHex(Global.BarBackgroundColor)
			});
		}
	}
}
