using MineFriendsForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineFriendsForms
{
	
	public partial class About : ContentPage
	{
		public About()
		{
			InitializeComponent();
            this.Title = "About";

            // DependencyService.Get returns null when no implementation is registered. In that
            // case the next line throws NullReferenceException.
            IDevice device = DependencyService.Get<IDevice>();

            textTitle.Text = "MineFriends v" + device.AppVersionName();

		}


    }
}
