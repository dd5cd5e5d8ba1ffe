/*
 * Settings page that verifies a player account, saves the resulting settings and shows the
 * player's name and a small skin image. Verification is a chain of callbacks. The login dialog
 * starts mojangApi.Authenticate, and its completion requests player info. That builds
 * Global.CurrentSettings, which SaveUser sends through minefriendsApi.CreateUser, and CreateUser's
 * completion stores the settings, registers for notifications and repaints the page. The
 * verifyAccount flag lasts across these callbacks so that only a verification run ends with the
 * success message, and the populating flag stops toggle changes made by PopulateScreen from
 * causing saves.
 */
using Acr.UserDialogs;
using MineFriendsPCL;
using MojangPCL;
using System;
using Xamarin.Forms;

namespace MineFriendsForms
{
    public partial class SettingsForm : ContentPage
    {
        /// <summary>
        /// Set when the login dialog is confirmed, and cleared on each failure path and at the end
        /// of CreateUserCompleted.
        /// </summary>
        bool verifyAccount = false;
        /// <summary>
        /// True while PopulateScreen writes the toggles; their OnChanged handlers call SaveUser,
        /// which returns early while this is set.
        /// </summary>
        bool populating = false;
        MojangAPI mojangApi = new MojangAPI();
        MineFriendsAPI minefriendsApi = new MineFriendsAPI();

        /// <summary>
        /// Hash taken from the entered credentials at login and copied into the new settings once
        /// player info arrives.
        /// </summary>
        string code = string.Empty;
        private Product unlimitedProduct;
        IInAppPurchase purchases;

        public SettingsForm()
        {
            InitializeComponent();

            this.Title = "Settings";

            mojangApi.AuthenticateCompleted += MojangApi_AuthenticateCompleted;
            mojangApi.PlayerInfoCompleted += MojangApi_PlayerInfoCompleted;
            this.buttonVerifyClicked.Clicked += ButtonVerifyClicked_Clicked;
            minefriendsApi.CreateUserCompleted += MinefriendsApi_CreateUserCompleted;
            buttonRestorPurchases.Clicked += ButtonRestorPurchases_Clicked;
            togglePlayerHidden.OnChanged += TogglePlayerHidden_OnChanged;
            toggleNotifications.OnChanged += ToggleNotifications_OnChanged;
            minefriendsApi.MineFriendsAPIError += MinefriendsApi_MineFriendsAPIError;
            mojangApi.MojangAPIError += MojangApi_MojangAPIError;
            buttonPurchase.Clicked += ButtonPurchase_Clicked;

            this.labelEmail.Tapped += LabelEmail_Tapped;
            this.labelPlugin.Tapped += LabelPlugin_Tapped;
            this.labelAbout.Tapped += LabelAbout_Tapped;

            // The constructor always removes the iOSPurchases section, so this page never shows
            // it.
            SettingsTable.Root.Remove(iOSPurchases);
        }

        private void LabelAbout_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new About());
        }

        private void LabelPlugin_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.spigotmc.org/resources/minefriends.4436/"));
        }

        private void LabelEmail_Tapped(object sender, EventArgs e)
        {
        }

        private void ButtonRestorPurchases_Clicked(object sender, EventArgs e)
        {
            // The resolved service is kept in purchases, which ButtonPurchase_Clicked also uses.
            purchases = DependencyService.Get<IInAppPurchase>();
            purchases.RestorePurchases();
        }

        private void Global_ProductNotifications_OnPurchasesRestored(int count)
        {
            ShowMessage(count + " purchases restored");
            purchases = DependencyService.Get<IInAppPurchase>();
            // Asking for products again lets the received-products handler redraw the button with
            // the restored state.
            purchases.GetProducts();
        }

        private void Global_ProductNotifications_OnInvalidProduct()
        {
            this.buttonPurchase.IsVisible = false;
            this.labelPurchase.Text = "No available products";
        }

        private void Global_ProductNotifications_PurchaseProductSuccess()
        {
            purchases = DependencyService.Get<IInAppPurchase>();
            purchases.GetProducts();
        }

        private void Global_ProductNotifications_PurchaseProductFailed(string message)
        {
            ShowMessage(message);
        }

        private void Global_ProductNotifications_OnReceivedValidProducts(System.Collections.Generic.List<Product> products)
        {
            // Only the first product is used. If the store marks it purchased, or the settings
            // already have UnlimitedFriends, the button is disabled and reads Purchased, and the
            // flag is saved. With no settings yet, the price is shown whatever the purchase state.
            if (products.Count > 0)
            {
                unlimitedProduct = products[0];
                this.labelPurchase.Text = unlimitedProduct.Title;
                string buttonText = string.Empty;
                if (Global.CurrentSettings == null)
                    buttonText = unlimitedProduct.FormattedPrice;
                else
                {
                    if (!unlimitedProduct.Purchased && (Global.CurrentSettings.UnlimitedFriends == false))
                        buttonText = unlimitedProduct.FormattedPrice;
                    else
                    {
                        buttonText = "Purchased";
                        this.buttonPurchase.IsEnabled = false;
                        Global.CurrentSettings.UnlimitedFriends = true;
                        DependencyService.Get<IStorage>().SaveSettings(Global.CurrentSettings);
                    }
                }
                // Two spaces on each side pad the button text.
                this.buttonPurchase.Text = "  " + buttonText + "  ";
                this.labelDescription.Text = unlimitedProduct.Description;
            }
            else
            {
                this.buttonPurchase.IsVisible = false;
                this.labelPurchase.Text = "No available products";
            }

        }

        private void ButtonPurchase_Clicked(object sender, System.EventArgs e)
        {
            purchases.PurchaseProduct(unlimitedProduct);
       }

        private void MojangApi_MojangAPIError(System.Exception e)
        {
            // The loading overlay started in VerifyAccount is hidden before the error alert is
            // shown.
            UserDialogs.Instance.HideLoading();
            ShowMessage("Error in Mojang API. " + e.Message);
        }

        private void MinefriendsApi_MineFriendsAPIError(Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            ShowMessage("Error in MineFriends API. " + ex.Message);
        }

        private void ToggleNotifications_OnChanged(object sender, ToggledEventArgs e)
        {
            // Each toggle change sends the whole settings object through CreateUser again.
            SaveUser();
        }

        private void TogglePlayerHidden_OnChanged(object sender, ToggledEventArgs e)
        {
            SaveUser();
        }

        protected override void OnAppearing()
        {
            // Repaints from Global.CurrentSettings every time the page appears.
            PopulateScreen();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ButtonVerifyClicked_Clicked(object sender, EventArgs e)
        {
            VerifyAccount();
        }

        private void VerifyAccount()
        {
            var config = new LoginConfig()
            {
                Title = "Minecraft login",
                LoginPlaceholder = "Email address",

                OnAction = (result) =>
                {
                    // A cancelled dialog does nothing. The flag is set before Authenticate so that
                    // the completion handlers see that a verification is under way.
                    if (result.Ok)
                    {
                        this.verifyAccount = true;
                        UserDialogs.Instance.ShowLoading("Verifying");
                        mojangApi.Authenticate(result.LoginText, result.Password, string.Empty);
                        IMath math = DependencyService.Get<IMath>();
                        // MD5 of a fixed prefix, the lowercased login text and the password, so an
                        // email differing only in letter case gives the same code.
                        code = math.MD5Hash("minefriends" + result.LoginText.ToLower() + result.Password);
                    }
                }
            };

            UserDialogs.Instance.Login(config);
        }

        private void MojangApi_AuthenticateCompleted(AuthResponse authResponse)
        {
            // On error the flag is reset and the loading overlay hidden; otherwise the chain
            // continues with the selected profile's id.
            if (authResponse.Result == RequestResult.error)
            {
                this.verifyAccount = false;
                UserDialogs.Instance.HideLoading();
                ShowMessage("Login failed. Verify your username and password");
            }
            else
                mojangApi.GetPlayerInfo(authResponse.selectedProfile.id);
        }

        private void MojangApi_PlayerInfoCompleted(PlayerInfo playerInfo)
        {
            if (playerInfo == null)
            {
                this.verifyAccount = false;
                UserDialogs.Instance.HideLoading();
                ShowMessage("Unable to retrieve player information");
            }
            else
            {
                // A fresh Settings replaces any earlier one; SaveUser then fills Hidden and
                // Notifications from the current toggles.
                Global.CurrentSettings = new Settings();
                Global.CurrentSettings.IGN = playerInfo.name;
                Global.CurrentSettings.UUID = playerInfo.id;
                Global.CurrentSettings.Code = this.code;
                // Stored as a string that PopulateScreen later decodes as Base64.
                Global.CurrentSettings.Skin = playerInfo.textureObject.Textures.Skin.Bytes;

                SaveUser();
            }
        }

        private void SaveUser()
        {
            // Skipped while PopulateScreen sets the toggles, which would otherwise cause a save
            // for each toggle on every repaint.
            if (populating)
                return;
            // If Global.CurrentSettings is null because no account is verified yet, the exception
            // is caught and an alert is shown instead.
            try
            {
                Global.CurrentSettings.Hidden = togglePlayerHidden.On;
                Global.CurrentSettings.Notifications = toggleNotifications.On;
                minefriendsApi.CreateUser(Global.CurrentSettings);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Could not save user");
            }
        }

        /// <summary>
        /// The settings argument is not read; the handler works from Global.CurrentSettings.
        /// </summary>
        private void MinefriendsApi_CreateUserCompleted(Settings settings)
        {
            UserDialogs.Instance.HideLoading();

            try
            {
                // The tag is UserID followed by the id, for example UserID42 for id 42, and it
                // registers this device for notifications.
                string utag = "UserID" + Global.CurrentSettings.UserID.ToString();
                // Storage and registration run on the main thread. A failure while building the
                // tag is ignored, so the page still repaints.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IStorage>().SaveSettings(Global.CurrentSettings);
                    DependencyService.Get<INotification>().RegisterUser(utag);
                });
            }
            catch { }

            PopulateScreen();

            if (verifyAccount)
                ShowMessage("Account verified! You can now add MineFriends from the Friends tab");
            // Marks friends for a refresh, as App does on start and resume.
            Global.UpdateFriends = true;
            this.verifyAccount = false;
        }

        private void PopulateScreen()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Set inside the main-thread block so that it covers exactly the toggle writes;
                // both exit paths clear it.
                populating = true;
                if (Global.CurrentSettings == null)
                {
                    ign.Text = "Click Verify Account to login";
                    // With no settings, notifications default to on and the page asks the user to
                    // verify.
                    toggleNotifications.On = true;
                    populating = false;
                    return;
                }

                this.togglePlayerHidden.On = Global.CurrentSettings.Hidden;
                this.toggleNotifications.On = Global.CurrentSettings.Notifications;

                if (Global.CurrentSettings.Skin != null)
                {
                    // The stored skin is Base64-decoded into image bytes, cropped through
                    // IGraphics and scaled to 50 by 50 for display.
                    byte[] decodedBytes = Convert.FromBase64String(Global.CurrentSettings.Skin);
                    var graphics = DependencyService.Get<IGraphics>();
                    byte[] croppedBytes = graphics.CropImage(decodedBytes, 8, 8, 8, 8);
                    var scaledImage = graphics.ScaleImage(croppedBytes, 50, 50);
                    this.imageSkin.Source = Global.BytesToImageSource(scaledImage);
                    this.imageSkin.IsVisible = true;
                }
                else
                    this.imageSkin.Source = null;

                this.ign.Text = Global.CurrentSettings.IGN;
                populating = false;
            });
        }

        void ShowMessage(string message)
        {
            var alert = new AlertConfig();
            alert.Message = message;

            // Queued on the main thread, so ShowMessage can be called from any thread, including
            // the API completion handlers.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Alert(alert);
            });
        }
    }
}
