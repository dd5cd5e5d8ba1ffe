/*
 * Shows the user's friend list and drives the add, delete, edit and join-by-MineChat actions on
 * it. GetFriends reloads the saved settings and asks the MineFriends API for the list. The
 * response, handled on the main thread, rebuilds the bound collection: cached friends that are
 * fresh enough are reused, and the rest are listed as the server sent them while Mojang player
 * info is requested to fill in name and skin. Adding resolves the typed name to a UUID through
 * Mojang before sending the request, and deleting reloads the list once the server confirms. Each
 * request shows a loading dialog that its completion or error handler hides;
 * Global.CurrentSettings, Global.UpdateFriends and Global.PushEvents are shared with the rest of
 * the app.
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
        public partial class FriendsForm : ContentPage
        {
                /// <summary>
                /// Handlers for both API objects are attached in the constructor, and every request
                /// this page makes goes through these two instances.
                /// </summary>
                MineFriendsAPI mineFriendsApi = new MineFriendsAPI();
                MojangAPI mojangApi = new MojangAPI();
                /// <summary>
                /// Bound as the list view's ItemsSource, so adding or clearing items updates the
                /// screen; it is cleared and refilled on each friends response, and player info
                /// responses find their entry in it by UUID.
                /// </summary>
                ObservableCollection<Friend> currentFriends = new ObservableCollection<Friend>();
                /// <summary>
                /// Set by the constructor so the first OnAppearing loads the list even when
                /// Global.UpdateFriends is false; OnAppearing clears it after that first load.
                /// </summary>
                bool initialLoad;

                /// <summary>
                /// Builds the toolbar and subscribes to every API event before any request can be
                /// made, so no response arrives without a handler.
                /// </summary>
                public FriendsForm()
                {
                        InitializeComponent();
                        Title = "Friends";

                        ToolbarItem toolbarItemAdd = new ToolbarItem
                        {
                                Text = "Add",
                                Icon = "plus.png"
                        };
                        toolbarItemAdd.Clicked += AddToolbar_Clicked;

                        ToolbarItem toolbarItemRefresh = new ToolbarItem
                        {
                                Text = "Refresh",
                                Icon = "reload.png"
                        };
                        toolbarItemRefresh.Clicked += RefreshToolbar_Clicked;

                        ToolbarItems.Add(toolbarItemAdd);
                        ToolbarItems.Add(toolbarItemRefresh);

                        // The list is bound to the list view, so the response is handled on the
                        // main thread.
                        mineFriendsApi.GetFriendsCompleted += friends => Device.BeginInvokeOnMainThread(() => mineFriendsApi_GetFriendsCompleted(friends));
                        // No main-thread dispatch here: the handler queues its own work onto the
                        // main thread.
                        mojangApi.PlayerInfoCompleted += MojangApi_PlayerInfoCompleted;

                        mineFriendsApi.MineFriendsAPIError += MineFriendsApi_MineFriendsAPIError;

                        mineFriendsApi.DeleteFriendCompleted += MineFriendsApi_DeleteFriendCompleted;
                        mojangApi.GetUUIDCompleted += MojangApi_GetUUIDCompleted;
                        mineFriendsApi.AddFriendCompleted += MineFriendsApi_AddFriendCompleted;

                        mojangApi.MojangAPIError += MojangApi_MojangAPIError;

                        // PushEvents is assigned inside this block, so a later FriendsForm finds
                        // it non-null and attaches nothing; logon and push notifications keep
                        // reloading the first instance that was built.
                        if (Global.PushEvents == null)
                        {
                                Global.PushEvents = new Eventer();
                                Global.PushEvents.OnLogon += PushEvents_OnLogon;
                                Global.Push.OnPushArrived += Global_Push_OnPushArrived;
                        }

                        listView.HasUnevenRows = true;
                        listView.ItemsSource = currentFriends;
                        listView.ItemSelected += ListView_ItemSelected;
                        initialLoad = true;
                }

                /// <summary>
                /// A logon reloads the list so it reflects the account that just signed in.
                /// </summary>
                void PushEvents_OnLogon()
                {
                        GetFriends();
                }

                /// <summary>
                /// Any push triggers a full reload, not an update of a single entry.
                /// </summary>
                void Global_Push_OnPushArrived()
                {
                        GetFriends();
                }

                /// <summary>
                /// Clearing SelectedItem below raises ItemSelected again with a null item, which
                /// the check here ignores; clearing it also lets the same row be tapped again
                /// later.
                /// </summary>
                void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
                {
                        if (e.SelectedItem == null)
                                return;

                        var friend = (Friend)e.SelectedItem;
                        listView.SelectedItem = null;
                        ActionSheetConfig config = new ActionSheetConfig();

                        config.SetTitle(friend.IGN);
                        // Each action captures the friend that was tapped, so it still targets
                        // that friend after the selection is cleared.
                        config.Add("Edit Friend", () => { EditFriend(friend); });
                        config.Add("Delete Friend", () => 
                                {
                                        ConfirmConfig confirm = new ConfirmConfig();
                                        confirm.Title = "Delete MineFriend";
                                        confirm.SetMessage("Are you sure you want to delete " + friend.IGN + "?");
                                        confirm.OnAction += (obj) => 
                                        {
                                                // Deletion runs only when the user confirms;
                                                // cancelling leaves the list as it is.
                                                if (obj)
                                                        RemoveFriend(friend);
                                        };
                                        UserDialogs.Instance.Confirm(confirm);
                                });

                        // The MineChat option is offered only when the friend has a non-empty
                        // display address.
                        if (friend.DiplayIP != string.Empty)
                        {
                                config.Add("Join with MineChat", () => 
                                        {
                                                // Tries the full MineChat app first, then the Lite
                                                // app, and only when neither can be opened offers to
                                                // show the store page.
                                                ILaunchProcess launch = DependencyService.Get<ILaunchProcess>();

                                                if (launch.CanOpenMineChat())
                                                {
                                                        launch.OpenMineChat(friend.DiplayIP);
                                                }
                                                else if (launch.CanOpenMineChatLite())
                                                {
                                                        launch.OpenMineChatLite(friend.DiplayIP);
                                                }
                                                else 
                                                {
                                                        ConfirmConfig confirm = new ConfirmConfig();
                                                        confirm.Title = "MineChat";
                                                        confirm.SetMessage("MineChat is not installed.  Would you like to view it int he App Store?");
                                                        confirm.OnAction += (obj) => 
                                                        {
                                                                if (obj)
                                                                        launch.OpenMineChatITunes();
                                                        };

                                                        UserDialogs.Instance.Confirm(confirm);
                                                }
                                });
                        }

                        config.SetCancel();

                        UserDialogs.Instance.ActionSheet(config);
                }

                /// <summary>
                /// Pushes the edit page without awaiting it, so this returns before navigation
                /// finishes.
                /// </summary>
                public void EditFriend(Friend friend)
                {
                        Navigation.PushAsync(new EditFriendForm(friend));
                }

                /// <summary>
                /// The catch covers only exceptions thrown by the DeleteFriend call itself; on
                /// success the loading dialog is hidden later by
                /// MineFriendsApi_DeleteFriendCompleted, or by the API error handler.
                /// </summary>
                void RemoveFriend(Friend friend)
                {
                        try
                        {
                                UserDialogs.Instance.ShowLoading("Deleting friend");

                                mineFriendsApi.DeleteFriend(friend, Global.CurrentSettings);   
                        }
                        catch (Exception ex)
                        {
                                ShowMessage("Cannot delete friend: " + ex.Message);
                        }
                }

                /// <summary>
                /// Reloading after a delete shows a new loading dialog, which the friends response
                /// then hides.
                /// </summary>
                void MineFriendsApi_DeleteFriendCompleted()
                {
                        UserDialogs.Instance.HideLoading();
                        GetFriends();
                }

                /// <summary>
                /// AddFriend reads Global.CurrentSettings without a null check, so this guard has
                /// to come first.
                /// </summary>
                void AddToolbar_Clicked(object sender, EventArgs e)
                {
                        if (Global.CurrentSettings == null)
                        {
                                UserDialogs.Instance.Alert("You must verify your account before adding friends");
                                return;
                        }

                        AddFriend();
                }

                void RefreshToolbar_Clicked(object sender, EventArgs e)
                {
                        if (Global.CurrentSettings == null)
                        {
                                UserDialogs.Instance.Alert("You must verify your account before viewing friends");
                                return;
                        }

                        GetFriends();
                }

                /// <summary>
                /// Reloads only on the first appearance or after another page sets
                /// Global.UpdateFriends, as RequestsForm does after accepting a request. Both flags
                /// are cleared before the load, so returning from a sub-page such as EditFriendForm
                /// doesn't refetch.
                /// </summary>
                protected override void OnAppearing()
                {
                        if (Global.UpdateFriends || initialLoad == true)
                        {
                                initialLoad = false;
                                Global.UpdateFriends = false;
                                GetFriends();
                        }

                        base.OnAppearing();
                }

                /// <summary>
                /// Settings are reloaded from storage on every call, so an account verified
                /// elsewhere is picked up here. With no settings, it goes two parents up, expecting
                /// the hosting tabbed page, and selects its child at index 2 instead of loading.
                /// </summary>
                public void GetFriends()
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
                        // The loading dialog is hidden by mineFriendsApi_GetFriendsCompleted or,
                        // on failure, by MineFriendsApi_MineFriendsAPIError.
                        mineFriendsApi.GetFriends(Global.CurrentSettings.UserID);       
                }

                /// <summary>
                /// Rebuilds the list from a server response. A cached friend is reused unless it is
                /// missing or its LastUpdate is more than one whole day old. TimeSpan.Days counts
                /// whole days, so an entry 1 day 23 hours old gives 1 and is kept, while one 2 days
                /// old is refetched; a null LastUpdate counts as DateTime.MinValue and always
                /// refetches.
                /// </summary>
                void mineFriendsApi_GetFriendsCompleted(ObservableCollection<Friend> friends)
                {
                        try
                        {
                                IStorage storage = DependencyService.Get<IStorage>();
                                // A null response makes the loop throw; the catch then hides
                                // loading and shows the error, and the list stays empty.
                                currentFriends.Clear();

                                foreach (var friend in friends)
                                {
                                        bool doLoad = false;
                                        var currentFriend = storage.LoadFriend(friend.UUID);

                                        if (currentFriend == null)
                                                doLoad = true;
                                        else if (DateTime.Now.Subtract(currentFriend.LastUpdate ?? DateTime.MinValue).Days > 1)
                                                doLoad = true;

                                        if (doLoad)
                                        {
                                                // The entry must be in the list before player info
                                                // is requested, because
                                                // MojangApi_PlayerInfoCompleted finds it there by
                                                // UUID to fill it in.
                                                AddFriendToList(friend);
                                                mojangApi.GetPlayerInfo(friend.UUID);
                                        }
                                        else
                                        {
                                                //update information
                                                currentFriend.Action = friend.Action;
                                                // A reused cached entry keeps its stored name and
                                                // skin but takes the server's current action, action
                                                // time, IP and friend ID.
                                                currentFriend.ActionTime = friend.ActionTime;
                                                currentFriend.IP = friend.IP;
                                                currentFriend.UserFriendID = friend.UserFriendID;

                                                AddFriendToList(currentFriend);
                                        }
                                }

                                UserDialogs.Instance.HideLoading();
                        }
                        catch (Exception ex)
                        {
                                UserDialogs.Instance.HideLoading();
                                ShowMessage("Error loading friends. " + ex.Message);
                        }
                }

                /// <summary>
                /// The work is queued onto the main thread because it edits an item bound to the
                /// list view. The try only covers queuing the work; the queued block runs later,
                /// outside it.
                /// </summary>
                void MojangApi_PlayerInfoCompleted(PlayerInfo playerInfo)
                {
                        try 
                        {
                                Device.BeginInvokeOnMainThread(() => 
                                {
                                        if (playerInfo == null)
                                                return;

                                        // The entry can be gone if the list was rebuilt after this
                                        // request was sent.
                                        Friend friend = GetFriendFromList(playerInfo.id);

                                        if (friend == null)
                                        {
                                                ShowMessage("Error loading friend");
                                                return;
                                        }

                                        // The skin arrives as base64. It is decoded, cropped and
                                        // scaled through IGraphics, then re-encoded so SkinBytes
                                        // stays a base64 string.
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
                                        // Stamping the time here keeps the next loads on the
                                        // cached copy until the day check in
                                        // mineFriendsApi_GetFriendsCompleted passes again.
                                        friend.LastUpdate = DateTime.Now;

                                        // Saved so later loads find this friend through
                                        // storage.LoadFriend by UUID.
                                        DependencyService.Get<IStorage>().SaveFriend(friend);
                                });
                        }
                        catch (Exception)
                        {
                        }
                }

                void AddFriend()
                {
                        // Counts the friends currently listed, so the limit applies to the last
                        // loaded list. For example, with an allowance of 5 and 5 friends shown,
                        // the prompt is refused unless UnlimitedFriends is set.
                        if (Global.CurrentSettings.UnlimitedFriends == false && currentFriends.Count >= Global.AllowedFriends)
                        {
                                ShowMessage("Only " + Global.AllowedFriends + " friends are allowed for free. You can purchase unlimited MineFriends on the Settings page.");
                                return;
                        }

                        PromptConfig config = new PromptConfig();
                        config.Title = "Add Friend";
                        config.SetMessage("Player name (IGN)");
                        config.OkText = "Add";

                        config.OnAction += result => 
                                {
                                        if (result.Ok == true)
                                        {
                                                // Compares the trimmed input to the account's own
                                                // name, ignoring case.
                                                if (result.Text.Trim().ToLower() == Global.CurrentSettings.IGN.ToLower())
                                                {
                                                        ShowMessage("You cannot add yourself as a friend");
                                                        return;
                                                }

                                                if (result.Text.Trim() == string.Empty)
                                                {
                                                        ShowMessage("Player name cannot be blank");
                                                        return;
                                                }

                                                UserDialogs.Instance.ShowLoading("Sending friend request");
                                                // The trimmed name goes to Mojang for a UUID; the
                                                // request continues in MojangApi_GetUUIDCompleted
                                                // and the loading dialog stays up until the add
                                                // completes or fails.
                                                mojangApi.GetUUID(result.Text.Trim());
                                        }
                                };

                        UserDialogs.Instance.Prompt(config);
                }

                void MojangApi_GetUUIDCompleted(UUIDResponse uuidResponse)
                {
                        // Only a ServerError result stops the chain here; any other result sends
                        // its id on to the MineFriends API.
                        if (uuidResponse.Result == RequestResult.ServerError)
                        {
                                UserDialogs.Instance.HideLoading();
                                ShowMessage(uuidResponse.Message);
                                return;
                        }

                        mineFriendsApi.AddFriend(uuidResponse.id, Global.CurrentSettings);
                }

                /// <summary>
                /// Only confirms the request was sent; the list isn't reloaded because the friend
                /// isn't added yet.
                /// </summary>
                void MineFriendsApi_AddFriendCompleted()
                {
                        UserDialogs.Instance.HideLoading();
                        ShowMessage("Friend request sent!");
                }

                void AddFriendToList(Friend friend)
                {
                        currentFriends.Add(friend);
                }

                /// <summary>
                /// Returns the first entry with that UUID, or null when none matches.
                /// </summary>
                Friend GetFriendFromList(string uuid)
                {
                        return currentFriends.FirstOrDefault(f => f.UUID == uuid);
                }

                /// <summary>
                /// Hides whatever loading dialog is up, since any MineFriends request can end here.
                /// </summary>
                void MineFriendsApi_MineFriendsAPIError(Exception ex)
                {
                        UserDialogs.Instance.HideLoading();

                        if (ex.Message != null)
                                ShowMessage("Error in MineFriends API. " + ex.Message);
                        else
                                ShowMessage("Error in MineFriends API");
                }

                void MojangApi_MojangAPIError(Exception e)
                {
                        UserDialogs.Instance.HideLoading();
                        ShowMessage("Error in Mojang API. " + e.Message);
                }

                /// <summary>
                /// Queues the alert onto the main thread, so API callbacks can call this from any
                /// thread.
                /// </summary>
                void ShowMessage(string message)
                {
                        Device.BeginInvokeOnMainThread(() => 
                                {
                                        AlertConfig alert = new AlertConfig();
                                        alert.Message = message;
                                        UserDialogs.Instance.Alert(alert);
                                });
                }

                public void Notification()
                {
                }
        }
}
