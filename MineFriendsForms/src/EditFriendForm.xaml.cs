/*
 * A page for one friend that shows their name as the title, their skin image and two switches, for
 * notifications and for sound. The friend comes in through the constructor and is kept for the
 * page's lifetime. OnAppearing copies the friend's values into the controls while the loading flag
 * is raised. After that, flipping either switch writes both values back onto the friend, saves it
 * through the platform IStorage service and sends it with the global settings through
 * UpdateNotify.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MineFriendsPCL;

namespace MineFriendsForms
{
	public partial class EditFriendForm : ContentPage
	{
		/// <summary>
		/// Set once in the constructor, read by OnAppearing and changed in place by ToggleChanged.
		/// </summary>
		private Friend currentFriend;
		private MineFriendsAPI mineFriendsAPI = new MineFriendsAPI();
		/// <summary>
		/// True only while OnAppearing is pushing stored values into the switches, so ToggleChanged
		/// ignores those changes.
		/// </summary>
		private bool loading;

		public EditFriendForm (Friend friend)
		{
			byte[] skin = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAQcUlEQVR4Xu1bCXBW1RU+fxayEhKWECirUGQJUAh7kZAIYZGgRWgV2WYsZdpp6Di4UIsF2toRRwcHph3RDotClQJRCARDgbCoLGlEIUAgBDCsCSRA9v31fPf/z9/7P/68PyEh1RkPw7z/vXfffe989zvnnnvPiY08yMTJkw2rJuHt21v28MG6dTZP77C6n5CQYPj4+NTZpLq6mnD/8qVL1K17d2e7b775hgYOHEgrV660fL/HjxMAIrmzDO4URxGcNycAOTk5znd36dKFRHkoKwKlRXlcazIA0JmuPM7zbt70OLhNwYDr168TFBYBEDoAcl1XvEkZIKMvL9LPm4sB+ijjOzDSwgCcy31hgLRpEgbIyIPyunhSHm2bggGwcTPN0bcVAACiyU1AzECon5eb2yw+ACYgAuo3uwm4s39hgycWNAUD3PkAfFPHjh3VDKDT3+yUmsQErDzdwwbghRdecDsNg/4Qd1Nkg2aB15YvN85kZFBJSYnq8JEePZz6XszOJl9v7zr1H/STwXT5ag4FBwe7PIOToKAg6hsZSV+np9PPpk9X9z/ZulUdw9q0oTv5+ep3T+19OJf5XI6BgYGUmZnp9ht69+6t7oEJV69coU6dO9f5rWAR2kH03zYAgIs6CEOHD6f827cJAIwcNlw9tGz5UnWcMiWedu5MoteWLKXj6cfZB0QoANq0bUtpx46pNqI8fnfn4ASK60rLbxyL7tyhmtpa9VxxcbFTgVYhISqwkbkfto8PF8fXs2dPp/Ly0OnTp6lfv3507tw5evTRR5194XpYWJgTADlHA5sEOvhosADKQxFhwsXsC5Sye7cLsgaHTzYHMX/92wR1D2DJs9IXrv/8mWecAOAcI28GAIpm8/MAwBzIyIthy398banxpz8vV8EbIkQAUltTo5pg9KEYBGahA6CPuIAk/dp+wx1h9ERkFHEOhf6ybCkV1tq1DfHyIoM1L6qRcxstWbbcOfLyjPQFFl359tv7TEBH04f7hEgYC+oLI3qwecCe9+/f7zZiBQjSl7tRBxtERHGAcYdZJ4xwAlCXCaTsTuY+bAxCrQsAAIPIoAmTJiu2uDMBAUBXGP4AJiFH+AAoCTOCwiL1cWSxsbEKADPtQ9h8zjAb7hUWqntCeSiOcxcfYF7sYNQhYAKonLh1i/799/2eNn2G03TkOb2RL9NRt3+zQyxh2kN50F+cqYw8+rFa0MhC6TYzLTQ0VDnC4JYtqbioyGkSOgvQnzBAgFE+QFdaPh6jCru2M4DH2kRC8QHCALQV0ftzB4DOAOlWB8BbM4s27dpSZVklie3jHQsWLDDWrFljwxQp0yFGWbd9mASkJQMi3t9sDjh3AqB7cJkSdQaYAVAPMwGFATjXnZ84RHOcMDYm5j4TcEd7XIMZxI57nP1IDrUPj6DcvJvUokULCgttrX7bQnzIt9zuQ0Tu3r1LuRyhisAZ6l4f13VA7nMu8VPijYrKCvJr4Udl5WWqnwD/APUbx6SdSZZL6MWvLjaOHjlKX3z+BVVVVann/fz8qF9kP4qPj6eMUxkuH2w+2bZtm2X/f1+71mjDpvktO1fIbscMNTZ6LB04eIBSU1M9LvH1d7oFQJRFQ/339RvXKT093fIFK1asMFL2pFDq/lQyjP8FcdFjo+mJJ56A36T9B1LVN8SOjaFj7GtKykopKCBQXasPALaKCtW2devWlHk2k2a+ulid//Ovb9DSZUsbB0BcXJyB0YdA4Y4d7NGTnHsCYNbsWQZMKCkpiaqr7OGqF9v0+Ljx6oPvMEVbBgVTLc8qwx0OF20ACkDwBMCbb75p+Pr6KnZ17dqV3n33XXov5TNKeOopDtpGNB4AmIAoLKYgQHyRkkQFVTwnWkiv3r2M9rxNlnU+i/Jy8xQLwtuHU98+fenajWvUv19/pThG3p14AkBMAN4cIJSV2s30yPGjDwbAs88+a9zknZ3WHCpeZrvCHBrMIwTqt2vXTnWO+xEREeqIKefWrVtUXFJMmMIi+/dXTsdms9G9e/do/vz5FBQcRCe+OqHMADImegyNHj1agRHSMsRF7xdfXMTtg9U75X16/xs3fWj/hht56ggn2LpNqPOanBfk36XKykp1PaJDOLUKCVMh8aJFi6z3BAUAURBHfMB/jh1l6hJVVtfSiJGjqIZDToB0PivLBQAxc9afRowaSRMnTFRzMii+cdNGKsgvoIULF1Kfvn2ooryCLmRdoJdeekndh+A5KwDeeuttp9KiFJ4LCPSjmmpDgQFw4O3vFd5Riudcuaz6btWqFT03c7Y1ADExMQYUK+AoCaMAumcxciHBgTzKpVTNH+pl86KooUNVp2YGaH6OfHx9aO7cudStWzeCnZ49e5Zyb+bSzOdmqtHHaM2ZPcc5O9QHAGEARhjT1+XLl2kRs6Y+8jaD55EBUVFRBmgPECorq3ga2cdOKoBKSiuo1rCPEgKM2ppadd79kR4uDECYLN7ey8tGMbGxKqQFYzDKCHDCw8OVIwRF31vznsvsUB8GgNL+foFO5adNm8bh9yN0985d1RfmfrznAi/cevboSSdOnKAxY8bQViy/DWufZQMDhP5px+2OCSMOBtwtsi9P/fxBtxq1FDUD4M37BdV8zz6aNhoybAh1iOhA5WXllHkuk0rLyiiS4+9OnTqpeGDd2nXqo/Ef7fGFViZg3g3BI2PGRFNbXsBlX8ym0aNGU1p6Gt3Ku0X5vNIsLLxHgYFBNHnyZPVNW/61xdoEwIBevXrR+fPn6VzmWfWQOwZ4+3grGzYDMH58HJ08dVKNLpgCkAICA5TC/n7+ijU+3j5UWFRIpaWl1PlHnel2/m0nsEe+PMZrgMA6nSDGr2VwiBphg5iRjrW4r28LNiW707ODzytVB2PRJmFhAq1evYr4kjUAwUGBBkbcy9tLfbyZATVMfcTzct8MwF9ef11tWpSXl9OpU6fUfxv/g+cHqABl2LBhlJKSohZNffv1pbBWYQqYIl60fPXV15YAQN8QBqCwuNCuqLYZAWDQh5Uw06wBGDdunIFlIgS+AJTWBTsz5Rx5YfSwPQVl9WnKPyBA0R0LAyiOkYDtox8b+wT7Nfs3AGD4AhyxSMGoYqvBEwPMCsZPmcoh+Y469dbve2QAh6fKCRby2hlK4tif53aMJI6IueEgBQTzLKAIZgIZCrcLb0cDBwxUCmdlZ9G1K9eoopKBMgsDYOUD0D8UgojS7s7ruucRADBAD0BguxjBDN4oHTBggBMATJPuGODOwuLiJtCQIUMU/a9evao88ln2LyveeKPBAMDHiPx77x4FBszN399fAVIXOAKYRwCEAYjyMPrwzojZAcTJkyepO8/pZhPIyDilRi0mOoZ2JidRzNhY50dmcaA0nXd9YCr9B/RX21vteRpM3JZIqQf2q3aTJk6m3Z/Z9xmwOLJiAACAsnoWSADQ0dSv4TcEz+3YscPaBzw9bZqaaSQMhuI3btxQHXTo0EGNIEZedcjTWOIniTR4cBQ7r3QOeuYpRfWNTNmbwzFq6BDqyru5UB4fhXbmvbt33llZLwAQV4iY/dT9tCL1PsiePXusAXD38Hf52voNG5TJZrCPgpy5cEHtNN9iE23HvmpHYmLjlsPfZeXxbbuSkw3MQgAhhGP9f6xfTxvef18pPXf+fEN+11ePBqFV304fZjtsuEj/o3iF+fKSJXSEd4GmsimDBfjdkPc3qHFDOn5YbQ8cPKgAOHb0qHpFTl4eFbPzloTLQ2dA1GOPGdfZ7hDVYdZgaSyIKg7BhmpHTndB9P4XL1umEjT3Cgo4aDKohI+RPD1DMniW+t3ChS7v5wySMWjwYHW/jNchkyZObFon2NwArN20iVphFuIpDVLgqBUo4I0ZyCuvvOKi4MZNmwwbB1/FPEARPP0+OXXq9xuAlatWUQveWwhglnTmKfUyry/mP/98vVgHcxkbHf39BgAMAPUlu/TLWbPqpXx9fVCDO2tuE2gCH2OJxQ8A1Jcq0u4HBjTzNOjOBKY++aSxY/v2BrPX3WA3uJPvAgMAAJQREH7BuY3NH33UYF0eKIhpbgAWcE5BZM2qVbbZc+caubxaxU4UAIDyuN+sAKQfPmzj6M3gSPCBUDdR0TISBACXuBKsNQc1BRz2tuclOipPsNkS4FimY7me66hbTt61q0Hf1KDGDXWY9WxvCcAzs2YpxXVBTCAC5bGVV2QPy+n/DgC22FBHIIlVFZM7agtw3Lt3ryXoyP7iGWR+8zmc3fLhhyS5f1z3lP/f8MEH6vneffrQmTNn6JPt2517BQDOvFhqcgZIdlmU1lPs9QFg8+bNRgEveCAG70DdyrnSoPz/vgMHjGBeWEEyOTW3//Bhy/2CJgcAiRapKQALkK3Raww8VZgAAOxESw0A0t9Ifa/+9FP6FSdePTEAAFzlbTqEz12YRUuWL3fuFI3kLJh5v6DJAdALLDAKqCn46YR4Z7GFJwCkAAKJUJgAGCC5f/TnqQLkD0uWGDxNqtH35WRsyr59zr2CYF5Q/e3tt110fhAAXJxWCHtjPbWOj8SWFfwAagiwZ9CNRwLb6mj38ccfuWyCzps3z5n+lhw/kqEQc84f1/RUOH6bs7/wAZ0cf12CmaGKU3YAAoIttHz+Ntz342vZvK/RaAC68d4clMNO7dEjX1ILH2SGiIYMH6H27fTiCncALP79y85iBigOpb19bFz5Ya8Dkry/Dg4KMSBdOnfj2uUpLjoAADhAMADHYp4hKnhjBEnaEtQPasrjd6MBAAMg6Wlp9kQob0ZwvpFzeaX0Yy5agP2DCVKDcAC1QFpFyCnOMdQlyO+j1gDlMHpViEt9gEX6+1hamgEArrJPacdxBCpHK3m7fO6cOU69Gw3AOc4PuEuuBnEFR1FJGcXEPM4U91UsgTkgn6ADUFpeqnL6qBJFZQnSaqFhoVykeZESExNJQCivKFX0h/JIvBw6dIgGDRpEKZ+lWOoARsAEShgIFH8+btogaRIAEJVJ+hyjGdoyWDFACiyGcsm9+AkzA3Ku5FAbnp+RSxwaNZQ+//Jz6sFFGMhBHjp0kDNVrvyYMWOGupCcnMwBUInH9Hed9HLcaBIA9AIK9AtGCAOUHffuQ1KDYGZAxmlOp+u5fW7vzP07UuE2YrNihhQ5UuQJCQtp9arVKiPtKffXLABICU0Vp729uc7AzAC9xAZU1E0ASVhdkDYXRZF1Rnm+8uCOGgFVH6CJp/z/QwcggudWqR1A7hCORhfk9Bzb56pGf9++va4AMAPcSX1rAOpiwLSnnzYSLcpu5X6jTQCzABYkUB6ODjG81BbgiD1/3JcahOTkXW4B0BX2VA8AwKSNZH91hbFfANYJALiHZ3RAJk6aZOC7Gg2AMECmOQCAtHok/8EUiiOQXdbrD+pigK60uQZg/Lj7awSENToAqDjZk5JiAwDIDsNvQOm4CROcrhT3BRAw90EAwGiqvQBsjphN4BLX8aGwAopjUYNpDaOPWQCmAAeZejDVXmUa2V/9UZWnfL/UBkg7Pf/vwzkDKI5aAFEa7eU3gJK/RZB2uCb3HwgA3WZRX4ACCggQdVdfIOEw2rRkMDZsWO+sMYiPt5e/uBNzTYAojrZQWImj/kiUwlH/Mz75SzT5qxR5j7T5L0IMCSVc+oZLAAAAAElFTkSuQmCC");
			byte[] newImage = DependencyService.Get<IGraphics>().CropImage(skin, 8, 8, 8, 8);
			string imageBase64 = Convert.ToBase64String(newImage);

			currentFriend = friend;

			// Creates the XAML controls; the toggle fields are only usable after this call, so the
			// subscriptions below must follow it.
			InitializeComponent ();

			// Both switches share one handler, which reads both switches, so a change to either
			// saves both values together.
			toggleSound.OnChanged += ToggleChanged;
			toggleNotifications.OnChanged += ToggleChanged;
		}

		/// <summary>
		/// The sender and event arguments are not used; the handler takes its state from the two
		/// switches directly.
		/// </summary>
		private void ToggleChanged(object sender, ToggledEventArgs e)
		{
			// Without this guard, the assignments in OnAppearing could save the friend and call
			// the server on every page display without any user action.
			if (loading) {
				return;
			}

			currentFriend.Notifiations = toggleNotifications.On;
			currentFriend.Sound = toggleSound.On;

			// The friend is saved on the device first, then the server update follows, so the
			// local copy is written even if the remote call fails.
			DependencyService.Get<IStorage>().SaveFriend(currentFriend);

			UpdateNotification();
		}

		/// <summary>
		/// Sends the edited friend together with Global.CurrentSettings, so the server call always
		/// carries the app-wide settings alongside this friend's flags.
		/// </summary>
		private void UpdateNotification()
		{
			mineFriendsAPI.UpdateNotify(currentFriend, Global.CurrentSettings);
		}

		/// <summary>
		/// Runs each time the page is shown and refreshes the title, image and switches from
		/// currentFriend.
		/// </summary>
		protected override void OnAppearing()
		{
			loading = true;
			this.Title = currentFriend.IGN;

			// SkinBytes holds base64 text, which is decoded to bytes before being turned into an
			// image source; a null value clears the image.
			if (currentFriend.SkinBytes != null) {
				byte[] skin = Convert.FromBase64String(currentFriend.SkinBytes);
				imageSkin2.ImageSource = Global.BytesToImageSource(skin);
			} else {
				imageSkin2.ImageSource = null;
			}
			
			toggleNotifications.On = currentFriend.Notifiations;
			toggleSound.On = currentFriend.Sound;

			base.OnAppearing ();
			// Cleared only after the switches are set and the base method has run, so any switch
			// events raised before this point are dropped.
			loading = false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
