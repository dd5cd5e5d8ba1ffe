/*
 * Builds the About page, titling it and showing the app version supplied by the platform's IDevice
 * service.
 */
using MineFriendsForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineFriendsForms
{
	
	public partial class About : ContentPage
	{
		public About()
		{
			// Runs first so that textTitle exists before it is set below.
			InitializeComponent();
            this.Title = "About";

            IDevice device = DependencyService.Get<IDevice>();

            textTitle.Text = "MineFriends v" + device.AppVersionName();

		}


    }
}
