// Replacement for the Xbox 360 storage device (Microsoft.Xna.Framework.Storage): a container is a real
// folder, <LocalApplicationData>/SavedGames/<name> (on Linux $XDG_DATA_HOME or ~/.local/share),
// created when it is opened, so what the game writes there is read back at the next start.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        /// <summary>The one device this machine has.</summary>
        public static readonly StorageDevice Local = new StorageDevice();

        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            string path = System.IO.Path.Combine(root, "SavedGames", titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        public StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
