using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MojangPCL
{
    /// <summary>
    /// Client of Mojang's sign-in, name and profile services. Each call reports through its Completed
    /// event, raised on the caller's thread; transport failures through MojangAPIError. The settings
    /// MOJANG_AUTHSERVER, MOJANG_API and MOJANG_SESSIONSERVER point the services elsewhere.
    /// </summary>
    public class MojangAPI
    {
        static readonly HttpClient client = new HttpClient();

        public event Action<AuthResponse> AuthenticateCompleted;
        public event Action<PlayerInfo> PlayerInfoCompleted;
        public event Action<UUIDResponse> GetUUIDCompleted;
        public event Action<Exception> MojangAPIError;

        static string Setting(string name, string publicAddress)
        {
            return (Environment.GetEnvironmentVariable(name) ?? publicAddress).TrimEnd('/');
        }

        /// <summary>
        /// A refused login is Result error, not an exception.
        /// </summary>
        public async void Authenticate(string login, string password, string clientToken)
        {
            try
            {
                var body = new { agent = new { name = "Minecraft", version = 1 }, username = login, password, clientToken };
                var response = await client.PostAsync(Setting("MOJANG_AUTHSERVER", "https://authserver.mojang.com") + "/authenticate",
                    new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
                string text = await response.Content.ReadAsStringAsync();
                var auth = JsonConvert.DeserializeObject<AuthResponse>(text);
                auth.Result = response.IsSuccessStatusCode ? RequestResult.Success : RequestResult.error;
                AuthenticateCompleted?.Invoke(auth);
            }
            catch (Exception ex)
            {
                MojangAPIError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Any answer but success, an unknown player among them, is ServerError with the service's message.
        /// </summary>
        public async void GetUUID(string name)
        {
            try
            {
                var response = await client.GetAsync(Setting("MOJANG_API", "https://api.mojang.com") + "/users/profiles/minecraft/" + Uri.EscapeDataString(name));
                var uuid = JsonConvert.DeserializeObject<UUIDResponse>(await response.Content.ReadAsStringAsync());
                uuid.Result = response.IsSuccessStatusCode ? RequestResult.Success : RequestResult.ServerError;
                GetUUIDCompleted?.Invoke(uuid);
            }
            catch (Exception ex)
            {
                MojangAPIError?.Invoke(ex);
            }
        }

        /// <summary>
        /// The profile with its skin: the Base64 "textures" property names the skin's address, and the
        /// PNG fetched from there is kept as Base64. An unknown profile gives null.
        /// </summary>
        public async void GetPlayerInfo(string uuid)
        {
            try
            {
                var response = await client.GetAsync(Setting("MOJANG_SESSIONSERVER", "https://sessionserver.mojang.com") + "/session/minecraft/profile/" + uuid);
                PlayerInfo playerInfo = null;
                if (response.IsSuccessStatusCode)
                {
                    JObject profile = JObject.Parse(await response.Content.ReadAsStringAsync());
                    playerInfo = profile.ToObject<PlayerInfo>();
                    var textures = profile["properties"]?.FirstOrDefault(p => (string)p["name"] == "textures");
                    if (textures != null)
                        playerInfo.textureObject = JsonConvert.DeserializeObject<TextureObject>(Encoding.UTF8.GetString(Convert.FromBase64String((string)textures["value"])));
                    string url = playerInfo.textureObject.Textures.Skin.Url;
                    if (url != null)
                        playerInfo.textureObject.Textures.Skin.Bytes = Convert.ToBase64String(await client.GetByteArrayAsync(url));
                }
                PlayerInfoCompleted?.Invoke(playerInfo);
            }
            catch (Exception ex)
            {
                MojangAPIError?.Invoke(ex);
            }
        }
    }

    public enum RequestResult
    {
        Success,
        error,
        ServerError
    }

    public class Profile
    {
        public string id { get; set; }
    }

    public class AuthResponse
    {
        public RequestResult Result { get; set; }
        public Profile selectedProfile { get; set; }
    }

    public class UUIDResponse
    {
        public RequestResult Result { get; set; }
        public string id { get; set; }
        [JsonProperty("errorMessage")]
        public string Message { get; set; }
    }

    public class PlayerInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public TextureObject textureObject { get; set; } = new TextureObject();
    }

    public class TextureObject
    {
        public Textures Textures { get; set; } = new Textures();
    }

    public class Textures
    {
        [JsonProperty("SKIN")]
        public Skin Skin { get; set; } = new Skin();
    }

    public class Skin
    {
        public string Url { get; set; }
        /// <summary>
        /// The skin PNG as Base64.
        /// </summary>
        public string Bytes { get; set; }
    }
}
