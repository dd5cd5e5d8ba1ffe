using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MineFriendsPCL;
using MojangPCL;
using Xunit;

/// <summary>
/// The app's clients of the MineFriends service and of Mojang's services, against the stand-in servers.
/// </summary>
public class ApiTests
{
    readonly World world = new World();
    readonly MineFriendsAPI mineFriends = new MineFriendsAPI();
    readonly MojangAPI mojang = new MojangAPI();
    TaskCompletionSource<object> answer;

    public ApiTests()
    {
        foreach (var setting in World.Settings)
            Environment.SetEnvironmentVariable(setting, world.Url);
        // TrySetResult lets a second or late event pass without throwing once the source is
        // complete.
        mineFriends.CreateUserCompleted += settings => answer.TrySetResult(settings);
        mineFriends.GetFriendsCompleted += friends => answer.TrySetResult(friends);
        mineFriends.GetFriendRequestsCompleted += friends => answer.TrySetResult(friends);
        mineFriends.AddFriendCompleted += () => answer.TrySetResult("added");
        mineFriends.AcceptFriendCompleted += () => answer.TrySetResult("accepted");
        mineFriends.MineFriendsAPIError += error => answer.TrySetResult(error);
        mojang.AuthenticateCompleted += auth => answer.TrySetResult(auth);
        mojang.GetUUIDCompleted += uuid => answer.TrySetResult(uuid);
    }

    async Task<object> Ask(Action call)
    {
        // The source is made before the call, so an event raised during the call itself still
        // lands on it.
        answer = new TaskCompletionSource<object>();
        call();
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task CreateUsersRequestAcceptAndListFriends()
    {
        var alice = new Settings { UUID = World.Alice, IGN = "Alice", Code = "alice-code" };
        var bob = new Settings { UUID = World.Bob, IGN = "Bob", Code = "bob-code" };
        Assert.Same(alice, await Ask(() => mineFriends.CreateUser(alice)));
        await Ask(() => mineFriends.CreateUser(bob));
        // The service numbers users by creation order, so Alice gets 1 and Bob 2, written into the
        // Settings objects that CreateUser hands back.
        Assert.Equal(new[] { 1, 2 }, new[] { alice.UserID, bob.UserID });

        Assert.Equal("added", await Ask(() => mineFriends.AddFriend(World.Bob, alice)));
        var requests = (ObservableCollection<Friend>)await Ask(() => mineFriends.GetFriendRequests(bob));
        Assert.Equal("Alice", requests.Single().IGN);
        Assert.Equal("accepted", await Ask(() => mineFriends.AcceptFriendRequest(requests[0], bob)));

        var friends = (ObservableCollection<Friend>)await Ask(() => mineFriends.GetFriends(alice.UserID));
        Assert.Equal(new[] { (2, World.Bob, "Bob") }, friends.Select(f => (f.UserID, f.UUID, f.IGN)));
    }

    [Fact]
    public async Task RefusalsComeBackAsResultsOrErrors()
    {
        // A 403 from authenticate comes back as an AuthResponse with Result error; an unknown
        // name, a 404, gives ServerError carrying the service's message.
        var refused = (AuthResponse)await Ask(() => mojang.Authenticate("alice@example.com", "wrong", string.Empty));
        Assert.Equal(RequestResult.error, refused.Result);

        var unknown = (UUIDResponse)await Ask(() => mojang.GetUUID("Nobody"));
        Assert.Equal(RequestResult.ServerError, unknown.Result);
        Assert.Contains("Nobody", unknown.Message);

        await Ask(() => mineFriends.CreateUser(new Settings { UUID = World.Alice, IGN = "Alice", Code = "alice-code" }));
        // The MineFriends client reports a refusal through MineFriendsAPIError, as an Exception
        // holding the server's plain text.
        var wrongCode = (Exception)await Ask(() => mineFriends.CreateUser(new Settings { UUID = World.Alice, IGN = "Alice", Code = "guess" }));
        Assert.Equal("Wrong code for Alice", wrongCode.Message);
    }
}
