// Stand-in servers on 127.0.0.1, the port given as the argument: the MineFriends web service (users keyed by
// Minecraft UUID and checked by their Code, friend requests, friends, per-friend notification switches, and the
// game-server plugin's login report) and Mojang's sign-in, name, profile and skin services, with the accounts of
// accounts.txt and the skins of skins/. State is kept in memory; every answer comes from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

public class Servers
{
    record Account(string Email, string Password, string Name, string Uuid);

    class User
    {
        public int UserID;
        public string UUID, IGN, Code, IP;
        public bool Hidden, Notifications;
        public int Action;
        public DateTime? ActionTime;
    }

    /// <summary>
    /// A friend request from From to To, a friendship once accepted.
    /// </summary>
    class Link
    {
        public int ID;
        public User From, To;
        public bool Accepted;
    }

    class Refusal : Exception
    {
        public int Status;
        public Refusal(int status, string message) : base(message) { Status = status; }
    }

    const int Request = 1, Accept = 2, Login = 3;

    readonly HttpListener listener = new HttpListener();
    readonly List<Account> accounts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "accounts.txt"))
        .Where(l => !l.StartsWith("#") && l.Trim() != "").Select(l => l.Split('\t')).Select(f => new Account(f[0], f[1], f[2], f[3])).ToList();
    readonly List<User> users = new List<User>();
    readonly List<Link> links = new List<Link>();
    readonly Dictionary<(int, int), JsonObject> switches = new Dictionary<(int, int), JsonObject>();

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine("Stand-in servers on http://127.0.0.1:" + args[0] + "/");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public static Servers Start(int port)
    {
        var servers = new Servers();
        servers.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        servers.listener.Start();
        System.Threading.Tasks.Task.Run(servers.Serve);
        return servers;
    }

    async System.Threading.Tasks.Task Serve()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            int status = 200;
            byte[] answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (this)
                    answer = Answer(context.Request, body == "" ? new JsonObject() : JsonNode.Parse(body).AsObject());
            }
            catch (Exception refusal)
            {
                status = (refusal as Refusal)?.Status ?? 400;
                answer = Encoding.UTF8.GetBytes(refusal.Message);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer);
            context.Response.Close();
        }
    }

    byte[] Answer(HttpListenerRequest request, JsonObject body)
    {
        string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
        if (path[0] == "skins")
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "skins", FindAccount(a => a.Uuid + ".png" == path[1]).Name + ".png"));
        JsonNode answer = (request.HttpMethod + " " + path[0]) switch
        {
            "POST authenticate" => Authenticate(body),
            "GET users" => Named(path[3]),
            "GET session" => Profile(path[3], request.Url.GetLeftPart(UriPartial.Authority)),
            "POST users" => SaveUser(body),
            "GET friends" => new JsonArray(Links(Find(int.Parse(path[1])), true).ToArray()),
            "POST requests" => path.Length == 1 ? AddRequest(body) : path[1] == "list" ? new JsonArray(Links(Check(body), false).ToArray()) : Answer(path[1], body),
            "POST friends" => path[1] == "delete" ? Delete(body) : Notify(body),
            "POST login" => LoginReport(body),
            _ => throw new Refusal(404, "Not found")
        };
        return Encoding.UTF8.GetBytes(answer.ToJsonString());
    }

    Account FindAccount(Func<Account, bool> match)
    {
        return accounts.FirstOrDefault(match) ?? throw new Refusal(404, "{\"errorMessage\":\"Couldn't find that profile\"}");
    }

    JsonNode Authenticate(JsonObject body)
    {
        var account = accounts.FirstOrDefault(a => a.Email.Equals((string)body["username"], StringComparison.OrdinalIgnoreCase) && a.Password == (string)body["password"]);
        if (account == null)
            throw new Refusal(403, "{\"error\":\"ForbiddenOperationException\",\"errorMessage\":\"Invalid credentials. Invalid username or password.\"}");
        // The answer lacks the availableProfiles list that Mojang's authenticate returns, and the
        // access token made here is never checked afterwards.
        return new JsonObject { ["accessToken"] = Guid.NewGuid().ToString("N"), ["clientToken"] = (string)body["clientToken"], ["selectedProfile"] = Profile(account) };
    }

    JsonNode Named(string name)
    {
        var account = accounts.FirstOrDefault(a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (account == null)
            throw new Refusal(404, new JsonObject { ["errorMessage"] = "Couldn't find any profile with name " + name }.ToJsonString());
        return Profile(account);
    }

    static JsonObject Profile(Account account)
    {
        return new JsonObject { ["id"] = account.Uuid, ["name"] = account.Name };
    }

    JsonNode Profile(string uuid, string server)
    {
        var account = FindAccount(a => a.Uuid == uuid);
        // The skin URL points back at this server rather than at Mojang's texture host.
        var textures = new JsonObject
        {
            ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            ["profileId"] = account.Uuid,
            ["profileName"] = account.Name,
            ["textures"] = new JsonObject { ["SKIN"] = new JsonObject { ["url"] = server + "/skins/" + account.Uuid + ".png" } }
        };
        var profile = Profile(account);
        profile["properties"] = new JsonArray(new JsonObject { ["name"] = "textures", ["value"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(textures.ToJsonString())) });
        return profile;
    }

    /// <summary>
    /// Creates the user, or saves an existing one whose Code matches.
    /// </summary>
    JsonNode SaveUser(JsonObject body)
    {
        var user = users.FirstOrDefault(u => u.UUID == (string)body["UUID"]);
        if (user == null)
            users.Add(user = new User { UserID = users.Count + 1, UUID = (string)body["UUID"], Code = (string)body["Code"] });
        else if (user.Code != (string)body["Code"])
            throw new Refusal(403, "Wrong code for " + user.IGN);
        user.IGN = (string)body["IGN"];
        user.Hidden = (bool)body["Hidden"];
        user.Notifications = (bool)body["Notifications"];
        return new JsonObject { ["UserID"] = user.UserID };
    }

    User Find(int userId)
    {
        return users.FirstOrDefault(u => u.UserID == userId) ?? throw new Refusal(404, "No such user");
    }

    User Check(JsonObject body)
    {
        var user = Find((int)body["UserID"]);
        if (user.Code != (string)body["Code"])
            throw new Refusal(403, "Wrong code for " + user.IGN);
        return user;
    }

    /// <summary>
    /// The user's friends, or the requests waiting for the user, as the app's Friend.
    /// </summary>
    IEnumerable<JsonNode> Links(User user, bool accepted)
    {
        foreach (var link in links.Where(l => l.Accepted == accepted && (l.To == user || (accepted && l.From == user))))
        {
            var friend = link.From == user ? link.To : link.From;
            var friendSwitches = switches.GetValueOrDefault((user.UserID, friend.UserID)) ?? new JsonObject { ["Notifiations"] = true, ["Sound"] = true, ["Vibrate"] = true };
            var json = new JsonObject
            {
                ["UserID"] = friend.UserID,
                ["UserFriendID"] = link.ID,
                ["UUID"] = friend.UUID,
                ["IGN"] = friend.IGN,
                ["Action"] = friend.Action,
                ["ActionTime"] = friend.ActionTime,
                ["IP"] = friend.Hidden ? null : friend.IP
            };
            foreach (var pair in friendSwitches)
                json[pair.Key] = pair.Value.DeepClone();
            yield return json;
        }
    }

    Link Between(User user, int friendUserId)
    {
        return links.FirstOrDefault(l => (l.From == user && l.To.UserID == friendUserId) || (l.To == user && l.From.UserID == friendUserId));
    }

    JsonNode AddRequest(JsonObject body)
    {
        var user = Check(body);
        var friend = users.FirstOrDefault(u => u.UUID == (string)body["UUID"]) ?? throw new Refusal(404, "That player has not joined MineFriends yet");
        if (friend == user)
            throw new Refusal(400, "You cannot add yourself as a friend");
        if (Between(user, friend.UserID) != null)
            throw new Refusal(409, "You are already friends with " + friend.IGN + ", or a request is waiting");
        links.Add(new Link { ID = links.Count == 0 ? 1 : links.Max(l => l.ID) + 1, From = user, To = friend });
        user.Action = Request;
        user.ActionTime = DateTime.Now;
        return new JsonObject();
    }

    JsonNode Answer(string answer, JsonObject body)
    {
        var user = Check(body);
        var link = Between(user, (int)body["FriendUserID"]);
        if (link == null || link.Accepted || link.To != user)
            throw new Refusal(404, "No such friend request");
        if (answer == "accept")
        {
            link.Accepted = true;
            user.Action = Accept;
            user.ActionTime = DateTime.Now;
        }
        else
            links.Remove(link);
        return new JsonObject();
    }

    JsonNode Delete(JsonObject body)
    {
        var link = Between(Check(body), (int)body["FriendUserID"]);
        if (link == null || !link.Accepted)
            throw new Refusal(404, "No such friend");
        links.Remove(link);
        return new JsonObject();
    }

    JsonNode Notify(JsonObject body)
    {
        var user = Check(body);
        if (Between(user, (int)body["FriendUserID"])?.Accepted != true)
            throw new Refusal(404, "No such friend");
        switches[(user.UserID, (int)body["FriendUserID"])] = new JsonObject { ["Notifiations"] = (bool)body["Notifiations"], ["Sound"] = (bool)body["Sound"], ["Vibrate"] = (bool)body["Vibrate"] };
        return new JsonObject();
    }

    /// <summary>
    /// What the game-server plugin reports when a player logs on: uuid and server address.
    /// </summary>
    JsonNode LoginReport(JsonObject body)
    {
        var user = users.FirstOrDefault(u => u.UUID == (string)body["uuid"]) ?? throw new Refusal(404, "No such user");
        user.IP = (string)body["ip"];
        user.Action = Login;
        user.ActionTime = DateTime.Now;
        return new JsonObject();
    }
}
