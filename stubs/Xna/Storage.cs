// Stand-in for XNA 4.0 on this host: storage. There is one device and no selector to show; a container is a
// folder under the root folder, and its files are plain files there.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// Where containers are kept: SavedGames in the user's home unless set otherwise.
        /// </summary>
        internal static string RootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SavedGames");

        private StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Completes at once, calling back on the caller's thread with the one device.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Completed.Finish(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Completed)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(RootDirectory, displayName);
            Directory.CreateDirectory(folder);
            return Completed.Finish(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Completed)result).Result;
        }

        private class Completed : IAsyncResult
        {
            public object Result;

            public static Completed Finish(object result, AsyncCallback callback, object state)
            {
                Completed completed = new Completed();
                completed.Result = result;
                completed.AsyncState = state;
                completed.AsyncWaitHandle = new ManualResetEvent(true);
                if (callback != null)
                {
                    callback(completed);
                }

                return completed;
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle { get; private set; }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return File.Open(Path.Combine(folder, file), fileMode, fileAccess, fileShare);
        }

        public void Dispose()
        {
        }
    }
}
