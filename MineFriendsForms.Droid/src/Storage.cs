/*
 * Registered as the Android IStorage, it keeps each object as one JSON file in the personal
 * folder, named after a key. Friends are keyed by "friend_" plus their uuid and the settings by
 * "settings". Save replaces the whole file, and Load reads it back through Json.NET.
 */
using System;
using System.IO;
using MineFriendsPCL;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MineFriendsForms.Droid.Storage))]
namespace MineFriendsForms.Droid
{
    /// <summary>
    /// The settings and each friend, by uuid, as JSON files in the app's personal folder; null when nothing
    /// is stored.
    /// </summary>
    public class Storage : IStorage
    {
        static string PathOf(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name + ".json");
        }

        static T Load<T>(string name)
        {
            string path = PathOf(name);
            // A file that does not exist gives default(T), which is null for Friend and Settings,
            // so the first launch reads as "nothing stored".
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        static void Save(string name, object value)
        {
            File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(value));
        }

        public void SaveFriend(Friend friend)
        {
            // A friend with UUID "abc" goes to friend_abc.json, so saving the same uuid again
            // overwrites the earlier friend.
            Save("friend_" + friend.UUID, friend);
        }

        public Friend LoadFriend(string uuid)
        {
            return Load<Friend>("friend_" + uuid);
        }

        public void SaveSettings(Settings settings)
        {
            Save("settings", settings);
        }

        public Settings LoadSettings()
        {
            return Load<Settings>("settings");
        }
    }
}
