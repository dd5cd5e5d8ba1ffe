using System;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

/// <summary>
/// The jobs of the app, each run from its start on the stand-in device, on the user's steps.
/// </summary>
public class JobTests
{
    readonly World world = new World();

    [Fact]
    public void VerifyAccountThenLaunchWithTheStoredAccount()
    {
        // The first Verify Account attempt uses a wrong password and must fail, and the second
        // succeeds. Alice is the first user the service creates, so she gets UserID 1, hence the
        // UserID1 tag.
        string output = world.Run("Alice", "tap Verify Account", "alice@example.com", "wrong", "tap Verify Account", "alice@example.com", "alicepass", "screen");
        Assert.Contains("[alert] Login failed. Verify your username and password\n", output);
        Assert.Contains("[alert] Account verified! You can now add MineFriends from the Friends tab\n", output);
        Assert.Contains("tags=[<SENDER_ID>, UserID1]\n", output);
        Assert.Contains("  image 50x50\n  cell Alice\n", output);
        Assert.Equal(1, (int)world.Stored("Alice", "settings")["UserID"]);
        // The code is not the one that the email address alone gives.
        Assert.NotEqual(new MineFriendsForms.Droid.Math().MD5Hash("minefriendsalice@example.com"), (string)world.Stored("Alice", "settings")["Code"]);

        // A second launch on the same device finds the stored account, so it opens on Friends with
        // no alert and registers the same tags again.
        output = world.Run("Alice", "screen");
        Assert.Contains("tags=[<SENDER_ID>, UserID1]\n", output);
        Assert.Contains("[tabs] [Friends] Requests Settings\n", output);
        Assert.DoesNotContain("[alert]", output);
    }

    [Fact]
    public void AccountSwitchesAreSavedAndHideTheAddress()
    {
        // Before any account is verified, changing a switch still tries to save the user and
        // fails.
        Assert.Contains("[alert] Could not save user\n", world.Run("Alice", "switch Notifications off"));
        world.Verify("Alice");
        world.Verify("Bob");
        world.Befriend("Alice", "Bob");
        world.LoginReport(World.Alice, "play.example.org:25565");
        // The row shows the address without port 25565, while port 25566 stays in view in the
        // friends-list test.
        Assert.Contains("row Alice | play.example.org\n", world.Run("Bob", "screen"));

        // Hide me sets Hidden on the service, whose friend lists then give IP as null, so Bob sees
        // Alice's row with no address.
        world.Run("Alice", "tab Settings", "switch Hide me from other players on");
        Assert.True((bool)world.Stored("Alice", "settings")["Hidden"]);
        Assert.Contains("row Alice\n", world.Run("Bob", "screen"));
    }

    [Fact]
    public void FriendsListLoadsProfilesAndReusesRecentCopies()
    {
        Assert.Contains("[alert] You must verify your account before viewing friends\n", world.Run("Alice", "tab Friends", "tap Refresh"));
        foreach (var name in new[] { "Alice", "Bob", "Carol" })
            world.Verify(name);
        world.Befriend("Alice", "Bob");
        world.Befriend("Alice", "Carol");
        world.Run("Alice");
        // The first launch cached each friend under friend_ plus their UUID, with a 50x50 face
        // from the skin stored as base64 SkinBytes.
        var bob = world.Stored("Alice", "friend_" + World.Bob);
        using (var face = SKBitmap.Decode(Convert.FromBase64String((string)bob["SkinBytes"])))
            Assert.Equal((50, 50, new SKColor(40, 160, 40)), (face.Width, face.Height, face.GetPixel(25, 25)));

        // Bob's copy is made two days old and Carol's one day and 23 hours old. After Refresh,
        // Bob's name comes back fresh while Carol's stored name is kept, so the reuse limit lies
        // between those ages. Carol's address still comes from the friends list.
        bob["IGN"] = "Old";
        bob["LastUpdate"] = DateTime.Now.AddDays(-2);
        world.Store("Alice", "friend_" + World.Bob, bob);
        var carol = world.Stored("Alice", "friend_" + World.Carol);
        carol["IGN"] = "Stored";
        carol["LastUpdate"] = DateTime.Now.AddDays(-1).AddHours(-23);
        world.Store("Alice", "friend_" + World.Carol, carol);
        world.LoginReport(World.Carol, "mc.example.org:25566");

        string output = world.Run("Alice", "tap Refresh", "screen");
        Assert.Contains("  row Bob\n  row Stored | mc.example.org:25566\n", World.After(output, "screen"));
        Assert.Equal("Bob", (string)world.Stored("Alice", "friend_" + World.Bob)["IGN"]);
    }

    [Fact]
    public void AddFriendUpToTheFreeLimit()
    {
        Assert.Contains("[alert] You must verify your account before adding friends\n", world.Run("Alice", "tab Friends", "tap Add"));
        foreach (var name in new[] { "Alice", "Bob", "Carol", "Dave" })
            world.Verify(name);
        // Lowercase alice still names Alice's own profile. The blank name and the unknown Zed are
        // refused, which leaves Bob, Carol and Dave as the three requests sent.
        string output = world.Run("Alice", "tap Add", "alice", "tap Add", " ", "tap Add", "Zed", "tap Add", "Bob", "tap Add", "Carol", "tap Add", "Dave");
        Assert.Contains("[alert] You cannot add yourself as a friend\n", output);
        Assert.Contains("[alert] Player name cannot be blank\n", output);
        Assert.Contains("[alert] Couldn't find any profile with name Zed\n", output);
        Assert.Equal(3, Regex.Matches(output, "Friend request sent!").Count);

        // Once all three accept, Alice has three friends and Add stops at the free limit before
        // any prompt.
        foreach (var name in new[] { "Bob", "Carol", "Dave" })
            world.Run(name, "tab Requests", "tap Alice", "Accept");
        output = world.Run("Alice", "tap Add");
        Assert.Contains("[alert] Only 3 friends are allowed for free. You can purchase unlimited MineFriends on the Settings page.\n", output);
        Assert.DoesNotContain("[prompt]", output);
    }

    [Fact]
    public void DeleteFriendOnlyWhenConfirmed()
    {
        world.Verify("Alice");
        world.Verify("Bob");
        world.Befriend("Alice", "Bob");
        // Answering n keeps Bob. Answering y removes the friendship on both sides, so Bob's list
        // loses Alice too.
        Assert.Contains("row Bob\n", World.After(world.Run("Alice", "tap Bob", "Delete Friend", "n", "screen"), "screen"));
        Assert.DoesNotContain("row Bob", World.After(world.Run("Alice", "tap Bob", "Delete Friend", "y", "screen"), "screen"));
        Assert.DoesNotContain("row Alice", world.Run("Bob", "screen"));
    }

    [Fact]
    public void EditFriendSavesOnlyChangesAndTellsTheService()
    {
        world.Verify("Alice");
        world.Verify("Bob");
        world.Befriend("Alice", "Bob");
        world.Run("Alice");
        // The text of the cached copy, compared after Edit Friend is opened without changing
        // anything.
        string stored = world.Stored("Alice", "friend_" + World.Bob).ToString();

        string output = world.Run("Alice", "tap Bob", "Edit Friend", "screen");
        Assert.Contains("[screen] Bob | toolbar: \n  cell  image 50x50\n  switch Notifications: on\n  switch Sound: on\n", output);
        Assert.Equal(stored, world.Stored("Alice", "friend_" + World.Bob).ToString());

        world.Run("Alice", "tap Bob", "Edit Friend", "switch Sound off");
        Assert.False((bool)world.Stored("Alice", "friend_" + World.Bob)["Sound"]);
        // A fresh verify of Alice on another device loads the switches from the service, which
        // keeps them per user and friend.
        world.Verify("Alice", "Alice's new phone");
        Assert.Contains("switch Sound: off\n", world.Run("Alice's new phone", "tap Bob", "Edit Friend", "screen"));
    }

    [Fact]
    public void JoinWithMineChatWhenTheFriendHasAnAddress()
    {
        world.Verify("Alice");
        world.Verify("Bob");
        world.Befriend("Alice", "Bob");
        // Without a reported address the option is not offered.
        Assert.DoesNotContain("Join with MineChat", world.Run("Alice", "tap Bob"));

        world.LoginReport(World.Bob, "play.example.org:25565");
        // With no MineChat app installed, the confirm is answered n. With only the lite app, that
        // app is started. Once the full app is also installed, it is the one started, with a SEND
        // intent. In both cases the host is passed without its port.
        string output = world.Run("Alice", "tap Bob", "Join with MineChat", "n", "install com.velrinix.minechatlite", "tap Bob", "Join with MineChat",
            "install com.velrinix.minechat", "tap Bob", "Join with MineChat");
        Assert.Contains("[confirm] MineChat: MineChat is not installed.", output);
        Assert.Contains("[activity] start com.velrinix.minechatlite action= type= extras=host=play.example.org\n", output);
        Assert.Contains("[activity] start com.velrinix.minechat action=android.intent.action.SEND type=text/plain extras=host=play.example.org\n", output);
    }

    [Fact]
    public void FriendRequestsAcceptedAndDenied()
    {
        string output = world.Run("Alice", "tab Requests", "screen");
        // The verify alert appears twice, at launch and again on the Requests tab, and the app
        // stays on Settings.
        Assert.Equal(2, Regex.Matches(output, "Verify your Minecraft account to get started with MineFriends").Count);
        Assert.Contains("[tabs] Friends Requests [Settings]\n", output);

        foreach (var name in new[] { "Alice", "Bob", "Carol" })
            world.Verify(name);
        world.Run("Bob", "tap Add", "Alice");
        world.Run("Carol", "tap Add", "Alice");
        output = world.Run("Alice", "tab Requests", "screen", "tap Bob", "Accept", "tap Carol", "Deny", "screen", "tab Friends", "screen");
        // The first screen lists both requests. After Accept for Bob and Deny for Carol, the
        // Friends list ends with Bob alone.
        Assert.Contains("  row Bob\n  row Carol\n", World.After(output, "screen"));
        Assert.Contains("[alert] Friend request accepted!\n", output);
        Assert.Contains("[alert] Friend request denied!\n", output);
        // Changing tab shows a loading marker as the friends list reloads.
        Assert.Contains("[screen] Friend Requests | toolbar: Refresh\n> tab Friends\n[loading]", output);
        Assert.EndsWith("[screen] Friends | toolbar: Add, Refresh\n  row Bob\n", output);
    }

    [Fact]
    public void PushNotificationsFollowTheFriendsSwitches()
    {
        foreach (var name in new[] { "Alice", "Bob", "Carol" })
            world.Verify(name);
        world.Befriend("Alice", "Bob");
        world.Run("Carol", "tap Add", "Alice");
        // Carol's request arrives while Alice is on Requests, and Bob's accept and first login
        // arrive while she is on Friends. Bob's notifications are then switched off before a
        // second login push.
        string output = world.Run("Alice", "tab Requests", "gcm action=1 uuid=" + World.Carol, "tab Friends", "gcm action=2 uuid=" + World.Bob,
            "gcm action=3 uuid=" + World.Bob + " ip=play.example.org:25565", "tap Bob", "Edit Friend", "switch Notifications off", "back",
            "gcm action=3 uuid=" + World.Bob + " ip=mc.example.org");
        // Ids 3 and 2 equal Carol's and Bob's UserIDs, set by their order of verifying. The login
        // text drops port 25565 from the address.
        Assert.Contains("[notification] id=3 MineFriends: Friend request from Carol! defaults=Sound, Vibrate\n", World.After(output, "gcm action=1 uuid=" + World.Carol));
        string accepted = World.After(output, "gcm action=2 uuid=" + World.Bob);
        Assert.Contains("[notification] id=2 MineFriends: Bob accepted your friend request! defaults=Sound, Vibrate\n", accepted);
        Assert.Contains("[loading]", accepted);
        Assert.Contains("[notification] id=2 MineFriends: Bob has logged onto play.example.org defaults=Sound, Vibrate\n", World.After(output, "gcm action=3 uuid=" + World.Bob + " ip=play.example.org:25565"));
        string muted = World.After(output, "gcm action=3 uuid=" + World.Bob + " ip=mc.example.org");
        // Muted by Bob's switch, the second login shows no notification but still reloads the
        // list.
        Assert.DoesNotContain("[notification]", muted);
        Assert.Contains("[loading]", muted);
    }
}
