/*
 * Lists incoming friend requests and lets the user accept or deny each one. Every appearance or
 * refresh reloads the saved settings and asks the MineFriends API for the requests. The response,
 * handled on the main thread, rebuilds the bound collection, reusing fresh cached entries and
 * requesting Mojang player info for the rest. Player info responses fill in name and skin and save
 * the friend. Accepting or denying shows a loading dialog and reloads the requests when done;
 * accepting also sets Global.UpdateFriends so FriendsForm reloads on its next appearance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using MineFriendsPCL;
using MojangPCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineFriendsForms
{
        public partial class RequestsForm : ContentPage
        {
                MineFriendsAPI mineFriendsApi = new MineFriendsAPI();
                MojangAPI mojangApi = new MojangAPI();
                /// <summary>
                /// Bound as the list view's ItemsSource; it is cleared and refilled on each
                /// requests response, and player info responses find entries in it by UUID.
                /// </summary>
                ObservableCollection<Friend> currentRequests = new ObservableCollection<Friend>();
                bool initialLoad;

                public RequestsForm()
                {
                        InitializeComponent();
                        Title = "Friend Requests";

                        // The list and its items are bound to the list view, so both responses
                        // are handled on the main thread.
                        mineFriendsApi.GetFriendRequestsCompleted += requests => Device.BeginInvokeOnMainThread(() => MineFriendsApi_GetFriendRequestsCompleted(requests));
                        mojangApi.PlayerInfoCompleted += playerInfo => Device.BeginInvokeOnMainThread(() => MojangApi_PlayerInfoCompleted(playerInfo));

                        // These completions call GetRequests, which starts another request and
                        // shows another loading dialog.
                        mineFriendsApi.AcceptFriendCompleted += MineFriendsApi_AcceptFriendCompleted;
                        mineFriendsApi.DenyFriendCompleted += MineFriendsApi_DenyFriendCompleted;

                        mineFriendsApi.MineFriendsAPIError += MineFriendsApi_MineFriendsAPIError;

                        listView.HasUnevenRows = true;
                        listView.ItemsSource = currentRequests;
                        listView.ItemSelected += ListView_ItemSelected;

                        ToolbarItem toolbarItemRefresh = new ToolbarItem
                        {
                                Text = "Refresh",
                                Icon = "reload.png"
                        };
                        toolbarItemRefresh.Clicked += RefreshToolbar_Clicked;

                        ToolbarItems.Add(toolbarItemRefresh);

                        initialLoad = true;
                }

                /// <summary>
                /// Hides the loading dialog of whichever request failed before showing the error.
                /// </summary>
                void MineFriendsApi_MineFriendsAPIError(Exception ex)
                {
                        UserDialogs.Instance.HideLoading();
                        ShowMessage("Error in MineFriends API. " + ex.Message);
                }

                void RefreshToolbar_Clicked(object sender, EventArgs e)
                {
                        GetRequests();
                }

                /// <summary>
                /// Unlike FriendsForm, this reloads on every appearance, so switching to this tab
                /// always fetches the requests again.
                /// </summary>
                protected override void OnAppearing()
                {
                        initialLoad = false;
                        GetRequests();

                        base.OnAppearing();
                }

                /// <summary>
                /// Same settings check as FriendsForm.GetFriends: with no saved settings it selects
                /// the tabbed parent's child at index 2 instead of loading. The whole settings
                /// object goes to the API, not just the user ID.
                /// </summary>
                public void GetRequests()
                {
                        Global.CurrentSettings = DependencyService.Get<IStorage>().LoadSettings();

                        if (Global.CurrentSettings == null)
                        {
                                ShowMessage("Verify your Minecraft account to get started with MineFriends");

                                TabbedPage parent = Parent.Parent as TabbedPage;

                                parent.CurrentPage = parent.Children[2];

                                return;
                        }

                        UserDialogs.Instance.ShowLoading();
                        mineFriendsApi.GetFriendRequests(Global.CurrentSettings);       
                }

                /// <summary>
                /// The loading dialog is hidden and the list cleared before the null check, so a
                /// null response leaves an empty list and no dialog. The freshness rule matches
                /// FriendsForm: cached entries more than one whole day old, or missing, are
                /// refetched.
                /// </summary>
                void MineFriendsApi_GetFriendRequestsCompleted(ObservableCollection<Friend> friendRequests)
                {
                        UserDialogs.Instance.HideLoading();

                        currentRequests.Clear();

                        if (friendRequests == null)
                        {
                                return;
                        }

                        IStorage storage = DependencyService.Get<IStorage>();

                        foreach (var friend in friendRequests)
                        {
                                bool doLoad = false;
                                var currentFriend = storage.LoadFriend(friend.UUID);

                                if (currentFriend == null)
                                        doLoad = true;
                                else if (DateTime.Now.Subtract(currentFriend.LastUpdate ?? DateTime.MinValue).Days > 1)
                                        doLoad = true;

                                if (doLoad)
                                {
                                        // Added before the player info request so the response can
                                        // find this entry by UUID.
                                        currentRequests.Add(friend);
                                        mojangApi.GetPlayerInfo(friend.UUID);
                                }
                                else
                                {
                                        //update information
                                        currentFriend.Action = friend.Action;
                                        currentFriend.ActionTime = friend.ActionTime;
                                        currentFriend.IP = friend.IP;
                                        currentFriend.UserFriendID = friend.UserFriendID;

                                        currentRequests.Add(currentFriend);
                                }
                        }
                }

                /// <summary>
                /// Unlike FriendsForm, no null check on playerInfo: a null response throws inside
                /// the try, and the catch shows the message. Any exception in the lookup or image
                /// steps stops this before the friend is saved.
                /// </summary>
                void MojangApi_PlayerInfoCompleted(PlayerInfo playerInfo)
                {
                        try 
                        {
                                // An exception in the lookup or image steps is shown, and the
                                // friend is then not saved.
                                Friend friend = GetFriendFromList(playerInfo.id);

                                if (friend == null)
                                {
                                        ShowMessage("Error loading friends");
                                        return;
                                }

                                // A base64 skin is decoded, cropped and scaled through IGraphics,
                                // then stored back as base64; with no skin the field is cleared.
                                if (playerInfo.textureObject.Textures.Skin.Bytes != null)
                                {
                                        byte[] skinBytes = Convert.FromBase64String(playerInfo.textureObject.Textures.Skin.Bytes);
                                        var graphicsApi = DependencyService.Get<IGraphics>();
                                        var croppedSkin = graphicsApi.CropImage(skinBytes, 8, 8, 8, 8);
                                        var scaledSkin = graphicsApi.ScaleImage(croppedSkin, 50, 50);
                                        friend.SkinBytes = Convert.ToBase64String(scaledSkin);
                                }
                                else
                                {
                                        friend.SkinBytes = null;
                                }

                                friend.IGN = playerInfo.name;
                                friend.UUID = playerInfo.id;
                                // The timestamp lets the next reload reuse this cached copy until
                                // the day check fails.
                                friend.LastUpdate = DateTime.Now;

                                DependencyService.Get<IStorage>().SaveFriend(friend);
                        }
                        catch (Exception ex)
                        {
                                ShowMessage("Error loading friends. " + ex.Message);
                        }
                }

                /// <summary>
                /// Both actions capture the tapped request, so each one acts on that entry.
                /// </summary>
                void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
                {
                        if (e.SelectedItem == null)
                                return;

                        var friend = (Friend)e.SelectedItem;
                        ActionSheetConfig config = new ActionSheetConfig();

                        config.SetTitle("Friend Request");
                        config.Add("Accept", () => { AcceptFriendRequest(friend); });
                        config.Add("Deny", () => { DenyFriendRequest(friend); });
                        config.SetCancel();
                        UserDialogs.Instance.ActionSheet(config);
                }

                /// <summary>
                /// The loading dialog is hidden by MineFriendsApi_AcceptFriendCompleted or the API
                /// error handler.
                /// </summary>
                void AcceptFriendRequest(Friend friend)
                {
                        UserDialogs.Instance.ShowLoading("Accepting friend request");
                        mineFriendsApi.AcceptFriendRequest(friend, Global.CurrentSettings);
                }

                void DenyFriendRequest(Friend friend)
                {
                        UserDialogs.Instance.ShowLoading("Denying friend request");
                        mineFriendsApi.DenyFriendRequest(friend, Global.CurrentSettings);
                }

                void MineFriendsApi_AcceptFriendCompleted()
                {
                        UserDialogs.Instance.HideLoading();

                        // FriendsForm.OnAppearing checks this flag and reloads its list on its
                        // next appearance.
                        Global.UpdateFriends = true;

                        ShowMessage("Friend request accepted!");

                        GetRequests();
                }

                void MineFriendsApi_DenyFriendCompleted()
                {
                        UserDialogs.Instance.HideLoading();

                        ShowMessage("Friend request denied!");

                        GetRequests();
                }

                /// <summary>
                /// Returns the first request with that UUID, or null when none matches.
                /// </summary>
                Friend GetFriendFromList(string uuid)
                {
                        return currentRequests.FirstOrDefault(f => f.UUID == uuid);
                }

                /// <summary>
                /// The alert is built on the calling thread; only showing it is queued onto the
                /// main thread.
                /// </summary>
                void ShowMessage(string message)
                {
                        AlertConfig ac = new AlertConfig();
                        ac.Message = message;

                        Device.BeginInvokeOnMainThread(() => 
                        {
                                UserDialogs.Instance.Alert(ac);
                        });
                }
        }
}
