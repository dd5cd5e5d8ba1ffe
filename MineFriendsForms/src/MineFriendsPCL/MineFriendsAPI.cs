/*
 * Every call goes through Send, which issues a GET when there is no body and a JSON POST
 * otherwise. Send turns a failed status or a thrown exception into one MineFriendsAPIError and a
 * null return. The public methods are async void, so callers learn results only through the
 * events. Each method raises its Completed event only when Send returned text. Friend operations
 * build their body with Body, pairing the caller's UserID and Code with the friend's fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MineFriendsPCL
{
    /// <summary>
    /// Client of the MineFriends web service, JSON over HTTP. Each call reports through its Completed
    /// event, raised on the caller's thread, and every failure through MineFriendsAPIError.
    /// </summary>
    public class MineFriendsAPI
    {
        /// <summary>
        /// Static, so every instance shares one client and its connections.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The service's address; the setting MINEFRIENDS_API points it elsewhere.
        /// </summary>
        static string BaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("MINEFRIENDS_API") ?? "https://minefriends.example/api").TrimEnd('/'); }
        }

        public event Action<Settings> CreateUserCompleted;
        public event Action<ObservableCollection<Friend>> GetFriendsCompleted;
        public event Action<ObservableCollection<Friend>> GetFriendRequestsCompleted;
        public event Action AddFriendCompleted;
        public event Action AcceptFriendCompleted;
        public event Action DenyFriendCompleted;
        public event Action DeleteFriendCompleted;
        public event Action<Exception> MineFriendsAPIError;

        /// <summary>
        /// Creates the user, or saves an existing one, and writes the service's UserID into settings.
        /// </summary>
        public async void CreateUser(Settings settings)
        {
            string json = await Send("/users", settings);
            if (json == null)
                return;
            // Only UserID is copied from the answer; the other fields of settings stay as the
            // caller set them, and that same object goes to CreateUserCompleted.
            settings.UserID = JsonConvert.DeserializeObject<Settings>(json).UserID;
            CreateUserCompleted?.Invoke(settings);
        }

        public async void GetFriends(int userId)
        {
            string json = await Send("/friends/" + userId, null);
            if (json != null)
                GetFriendsCompleted?.Invoke(JsonConvert.DeserializeObject<ObservableCollection<Friend>>(json));
        }

        public async void GetFriendRequests(Settings settings)
        {
            // With an empty Friend the body carries FriendUserID 0, a null UUID and false flags
            // next to the user's UserID and Code.
            string json = await Send("/requests/list", Body(settings, new Friend()));
            if (json != null)
                GetFriendRequestsCompleted?.Invoke(JsonConvert.DeserializeObject<ObservableCollection<Friend>>(json));
        }

        public async void AddFriend(string uuid, Settings settings)
        {
            // Only the UUID is set, so FriendUserID goes out as 0.
            if (await Send("/requests", Body(settings, new Friend { UUID = uuid })) != null)
                AddFriendCompleted?.Invoke();
        }

        public async void AcceptFriendRequest(Friend friend, Settings settings)
        {
            if (await Send("/requests/accept", Body(settings, friend)) != null)
                AcceptFriendCompleted?.Invoke();
        }

        public async void DenyFriendRequest(Friend friend, Settings settings)
        {
            if (await Send("/requests/deny", Body(settings, friend)) != null)
                DenyFriendCompleted?.Invoke();
        }

        public async void DeleteFriend(Friend friend, Settings settings)
        {
            if (await Send("/friends/delete", Body(settings, friend)) != null)
                DeleteFriendCompleted?.Invoke();
        }

        public async void UpdateNotify(Friend friend, Settings settings)
        {
            // No Completed event follows; a failure still reaches MineFriendsAPIError through
            // Send.
            await Send("/friends/notify", Body(settings, friend));
        }

        static object Body(Settings settings, Friend friend)
        {
            // The anonymous type's member names become the JSON keys; the friend's UserID is
            // renamed FriendUserID because two members named UserID would not compile.
            return new { settings.UserID, settings.Code, FriendUserID = friend.UserID, friend.UUID, friend.Notifiations, friend.Sound, friend.Vibrate };
        }

        /// <summary>
        /// Posts body as JSON, or gets path when body is null. Returns the answer, or null after
        /// raising MineFriendsAPIError with the service's message or the transport's.
        /// </summary>
        async Task<string> Send(string path, object body)
        {
            string error;
            try
            {
                var response = body == null
                    ? await client.GetAsync(BaseUrl + path)
                    : await client.PostAsync(BaseUrl + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
                // The body is read before the status check so that an error answer's text can
                // become the error message.
                string text = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                    return text;
                error = text;
            }
            catch (Exception ex)
            {
                // Covers network failures and any failure while reading the answer.
                error = ex.Message;
            }
            // The raised exception holds only the message text; the null return is what stops the
            // caller's Completed event.
            MineFriendsAPIError?.Invoke(new Exception(error));
            return null;
        }
    }
}
