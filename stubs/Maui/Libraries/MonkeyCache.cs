// Stand-in for MonkeyCache.FileStore (not served for plain net10.0): a barrel of JSON files, one per key, with an
// expiry, in the app's data directory under Barrel.ApplicationId.
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null);
        T Get<T>(string key);
        bool Exists(string key);
        void Empty(params string[] key);
        void EmptyAll();
    }
}

namespace MonkeyCache.FileStore
{
    public sealed class Barrel : IBarrel
    {
        sealed record Entry(DateTime ExpiresUtc, string Data);

        readonly string folder;
        Barrel(string folder) => this.folder = folder;

        public static string ApplicationId { get; set; } = "";

        // the barrel of the app's current data directory
        public static IBarrel Current => new Barrel(Path.Combine(FileSystem.Current.AppDataDirectory, ApplicationId, "MonkeyCache"));

        string FileOf(string key) => Path.Combine(folder, Uri.EscapeDataString(key) + ".json");

        /// <summary>
        /// The eTag argument is dropped and never stored in this stub, whereas MonkeyCache keeps it
        /// with the entry.
        /// </summary>
        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(FileOf(key), JsonSerializer.Serialize(new Entry(DateTime.UtcNow + expireIn, JsonSerializer.Serialize(data))));
        }

        public T Get<T>(string key)
            => Exists(key) ? JsonSerializer.Deserialize<T>(JsonSerializer.Deserialize<Entry>(File.ReadAllText(FileOf(key))).Data) : default;

        public bool Exists(string key) => File.Exists(FileOf(key));

        public void Empty(params string[] key)
        {
            foreach (var k in key) File.Delete(FileOf(k));
        }

        public void EmptyAll()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
