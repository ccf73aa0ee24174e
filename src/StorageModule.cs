using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace IndieEngine
{
    /// <summary>
    /// This module allows storing and loading game data in the filesystem of the device XNA is running on.
    /// </summary>
    public class StorageModule
    {
        /// <summary>
        /// isSaving and isLoading are set under the lock but cleared by the worker thread; together
        /// they make save and load mutually exclusive, so only one worker thread runs at a time.
        /// </summary>
        private bool isSaving;
        private bool isLoading;
        /// <summary>
        /// Once set, this stays true for the life of the module, and every later SaveData and
        /// LoadData call returns without doing anything.
        /// </summary>
        private bool storageDisabled;
        private bool useCommonFile;
        /// <summary>
        /// Set before BeginShowSelector is called and cleared by the selector callback, which may
        /// run before the call returns; CheckStorageDevice polls it to wait for the user's choice.
        /// </summary>
        private bool callbackPending;

        private StorageData storageData;
        private StorageDevice storageDevice;
        
        public string applicationName = "OoziEarthAdventure";
        
        private static StorageModule instance;
        public static StorageModule Get
        {
            get
            {
                return instance;
            }
        }

        public StorageData StorageData
        {
            get
            {
                return storageData;
            }
        }

        public string ApplicationName
        {
            get
            {
                return applicationName;
            }

            set
            {
                applicationName = value;
            }
        }

        public bool IsWorking
        {
            get
            {
                return isSaving || isLoading;
            }
        }

        /// <summary>
        /// The last constructed instance becomes the one returned by Get.
        /// </summary>
        public StorageModule()
        {
            instance = this;
        }
       
        /// <summary>
        /// Saves the given data object in the device filesystem.
        /// 
        /// This method will return immediately back and the storing procedure
        /// will take place on a separate thread.
        /// 
        /// @param useCommonFile - true if you want the data to be stored in a common data file, 
        /// used for example when you want to store game settings rather than the player save game data.
        /// </summary>
        public void SaveData(StorageData data, bool useCommonFile)
        {
            // A call made while a save or load is running, or after storage was disabled, is
            // dropped silently rather than queued.
            lock (this)
            {
                if (storageDisabled)
                {
                    return;
                }

                if (isSaving)
                {
                    return;
                }

                if (isLoading)
                {
                    return;
                }

                isSaving = true;

                // The caller's object is kept by reference and written later on the worker thread,
                // so changes made to it before the write finishes can end up in the file.
                storageData = data;
                // The worker reads this field rather than a parameter, which is why it is only set
                // once the busy checks have passed.
                this.useCommonFile = useCommonFile;

                Thread t = new Thread(SaveDataThread);
                t.Start();
            }
        }

        /// <summary>
        /// Loads the storage data.
        /// The loading procedure is asynchronous. After the call is done, you can check
        /// whether loading is finished calling IsWorking.
        /// 
        /// @param useCommonFile - true if you want the data to be loaded from a common data file, 
        /// used for example when you want to load game settings rather than the player save game data.
        /// </summary>
        public void LoadData(bool useCommonFile)
        {
            lock (this)
            {
                if (storageDisabled)
                {
                    return;
                }

                if (isSaving)
                {
                    return;
                }

                if (isLoading)
                {
                    return;
                }

                isLoading = true;

                this.useCommonFile = useCommonFile;

                Thread t = new Thread(LoadDataThread);
                t.Start();
            }
        }

        /// <summary>
        /// With forceSelector false, the selector is shown only when there is no device yet or the
        /// current one is disconnected. If the user picks nothing, storage is disabled for good.
        /// </summary>
        private void CheckStorageDevice(bool forceSelector)
        {
            if (!storageDisabled &&
                (storageDevice == null || !storageDevice.IsConnected || forceSelector))
            {
                // The old device is dropped, so the loop below waits for the new choice.
                storageDevice = null;
                chooseDevice();
            }

            // Blocks the worker thread until the selector callback stores a device. If
            // BeginShowSelector threw, callbackPending is false again and the loop ends at once.
            while (storageDevice == null && callbackPending)
            {
                Thread.Sleep(1);
            }

            if (storageDevice == null)
            {
                storageDisabled = true;
            }
        }

        /// <summary>
        /// The common file is shared by every player. Otherwise each signed-in gamer gets a file
        /// named after their gamertag, and the fallback name covers no signed-in main player.
        /// </summary>
        private string GetFilePath()
        {
            string path = "";

            if (useCommonFile)
            {
                path = "common_data.sav";
            }
            else
            {
                // Indexing uses InputModule's main player index; an index with no signed-in gamer
                // gives null here and so uses the fallback file.
                Gamer gamer = Gamer.SignedInGamers[InputModule.Get.MainPlayerIndex];

                if (gamer != null)
                {
                    path = gamer.Gamertag + ".sav";
                }
                else
                {
                    path = "_gamer.sav";
                }
            }

            return path;
        }

        private void SaveDataThread()
        {
            try
            {
                CheckStorageDevice(false);

                if (storageDisabled)
                {
                    isSaving = false;
                    return;
                }

                string path = GetFilePath();

                // Open a storage container.
                StorageContainer container = null;

                try
                {
                    // If opening fails, for example because the device went away, the selector is
                    // shown again once and the open is retried; a second failure lands in the
                    // outer catch.
                    container = OpenContainer(storageDevice, applicationName + "Saves");
                }
                catch (Exception e)
                {
                    CheckStorageDevice(true);
                    container = OpenContainer(storageDevice, applicationName + "Saves");
                }

                // Dispose the container at the end, to commit changes, even when writing throws.
                using (container)
                {
                    // Create a new file.
                    if (!container.FileExists(path))
                    {
                        // Create the file.
                        Stream stream = container.CreateFile(path);

                        // Dispose the stream.
                        stream.Close();
                    }

                    // The file is created first when missing because FileMode.Truncate needs an
                    // existing file.
                    if (container.FileExists(path))
                    {
                        // Close the file at the end, even when the data can't be written.
                        using (Stream stream = container.OpenFile(path, FileMode.Truncate, FileAccess.Write, FileShare.None))
                        {
                            storageData.StoreToStream(stream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Reached on success and on any swallowed exception, so IsWorking always falls back to
            // false.
            isSaving = false;
        }

        private void LoadDataThread()
        {
            try
            {
                // A fresh, empty object replaces the old one before the device is checked, so a
                // failed or disabled load leaves StorageData empty and every getter returns its
                // default.
                storageData = new StorageData();

                CheckStorageDevice(false);

                if (storageDisabled)
                {
                    isLoading = false;
                    return;
                }

                // Open a storage container.
                StorageContainer container = null;

                try
                {
                    container = OpenContainer(storageDevice, applicationName + "Saves");
                }
                catch (Exception e)
                {
                    CheckStorageDevice(true);
                    container = OpenContainer(storageDevice, applicationName + "Saves");
                }

                string path = GetFilePath();

                // Dispose the container at the end, even when reading throws.
                using (container)
                {
                    // Check to see whether the save exists.
                    if (container.FileExists(path))
                    {
                        // Close the file at the end, even when it can't be read.
                        using (Stream stream = container.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            storageData.LoadFromStream(stream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Reached on success and on any swallowed exception, so IsWorking always falls back to
            // false.
            isLoading = false;
        }

        /// <summary>
        /// Runs on a thread owned by the framework. When EndShowSelector throws, callbackPending
        /// stays true, so a worker waiting in CheckStorageDevice does not leave its loop.
        /// </summary>
        private void deviceSelectorCallback(IAsyncResult result)
        {
            try
            {
                if (result != null)
                {
                    if (result.IsCompleted)
                    {
                        // Get the selected storage device and store it for future access.
                        storageDevice = StorageDevice.EndShowSelector(result);
                        
                        // Cleared only after storageDevice is assigned, so the waiting loop sees
                        // the device once it stops waiting.
                        callbackPending = false;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        public void chooseDevice()
        {
            try
            {
                callbackPending = true;

                StorageDevice.BeginShowSelector(deviceSelectorCallback, null);
            }
            catch (Exception e)
            {
                callbackPending = false;
            } 
        }

        /// <summary>
        /// Opens a storage container.
        /// </summary>
        /// <param name="storageDevice">The storage device to open the container on.</param>
        /// <param name="saveGameName">The name of the container to open.</param>
        /// <returns>The open storage container.</returns>
        private static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Turns the async open into a blocking call; this is only acceptable because it runs
            // on a worker thread.
            IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(result);

            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            return container;
        }
    }

    /// <summary>
    /// This class represent a stored data structure that can be saved or loaded from the device filesystem.
    /// It is a really simple XML tree structure aimed to store properties with names and values.
    /// </summary>
    public class StorageData
    {
        /// <summary>
        /// A list, not a dictionary: duplicate names are kept in insertion order, and a lookup
        /// returns whichever match the circular search reaches first.
        /// </summary>
        private List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Remembers the last matched entry, so that values read back in the order they were stored
        /// are each found with one or two comparisons.
        /// </summary>
        private int previousValueIndex;

        /// <summary>
        /// Stores the value of the string into the storage data.
        /// </summary>
        public void StoreValue(string parameterName, string value)
        {
            KeyValuePair<string, string> pair = new KeyValuePair<string, string>(parameterName, value);

            entries.Add(pair);
        }

        /// <summary>
        /// Stores the value of the int into the storage data.
        /// </summary>
        public void StoreValue(string parameterName, int value)
        {
            StoreValue(parameterName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores the value of the float into the storage data.
        /// </summary>
        public void StoreValue(string parameterName, float value)
        {
            StoreValue(parameterName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores the value of the double into the storage data.
        /// </summary>
        public void StoreValue(string parameterName, double value)
        {
            StoreValue(parameterName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores the value of the bool into the storage data.
        /// </summary>
        public void StoreValue(string parameterName, bool value)
        {
            // Bools are stored as 1 or 0; GetBoolValue treats only 1 as true.
            StoreValue(parameterName, value ? 1 : 0);
        }

        /// <summary>
        /// Gets the value of the stored string. If there's no value with the specified name, the default value is returned.
        /// </summary>
        public string GetStringValue(string parameterName, string defaultValue)
        {
            if (entries.Count == 0)
            {
                return defaultValue;
            }

            // This speeds up sequential access significantly.
            if (previousValueIndex < entries.Count)
            {
                if (entries[previousValueIndex].Key.Equals(parameterName))
                {
                    return entries[previousValueIndex].Value;
                }
            }

            // The search wraps around the list from just after the last hit and stops when it is
            // back at that hit, already checked above. Example: with 5 entries and
            // previousValueIndex 3, it checks 4, 0, 1, 2.
            int i = (previousValueIndex + 1) % entries.Count;

            while (i != previousValueIndex)
            {
                if (entries[i].Key.Equals(parameterName))
                {
                    // A miss leaves the index unchanged, so failed lookups do not disturb the
                    // sequential fast path.
                    previousValueIndex = i;
                    return entries[i].Value;
                }

                i = (i + 1) % entries.Count;
            }
            
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the stored int. If there's no value with the specified name, the default value is returned.
        /// </summary>
        public int GetIntValue(string parameterName, int defaultValue)
        {
            string data = GetStringValue(parameterName, null);

            if (data != null)
            {
                try
                {
                    return int.Parse(data, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value of the stored bool. If there's no value with the specified name, the default value is returned.
        /// </summary>
        public bool GetBoolValue(string parameterName, bool defaultValue)
        {
            // A stored value that is not an integer gives the default, but any integer other than
            // 1, such as 2, reads as false.
            return GetIntValue(parameterName, defaultValue ? 1 : 0) == 1;
        }

        /// <summary>
        /// Gets the value of the stored float. If there's no value with the specified name, the default value is returned.
        /// </summary>
        public float GetFloatValue(string parameterName, float defaultValue)
        {
            string data = GetStringValue(parameterName, null);

            if (data != null)
            {
                try
                {
                    return float.Parse(data, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value of the stored double. If there's no value with the specified name, the default value is returned.
        /// </summary>
        public double GetDoubleValue(string parameterName, double defaultValue)
        {
            string data = GetStringValue(parameterName, null);

            if (data != null)
            {
                try
                {
                    return double.Parse(data, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Loads the storage data from a filestream.
        /// </summary>
        /// <param name="stream">The filestream to load from</param>
        public void LoadFromStream(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);

            entries.Clear();
            previousValueIndex = 0;
            
            // Descendants also returns nested elements, but StoreToStream only ever writes flat
            // children of Root.
            foreach (XElement entry in doc.Root.Descendants())
            {
                entries.Add(new KeyValuePair<string, string>(entry.Name.ToString(), entry.Value));
            }
        }

        /// <summary>
        /// Stores the storage data in a filestream.
        /// </summary>
        /// <param name="fileStream">The filestream to write to</param>
        public void StoreToStream(Stream fileStream)
        {
            XDocument doc = new XDocument(new XElement("Root"));
            doc.Declaration = new XDeclaration("1.0", "", "");

            foreach (KeyValuePair<string, string> pair in entries)
            {
                // Keys become XML element names, so a key that is not a valid XML name, such as
                // one with spaces or starting with a digit, makes this throw, and the save is lost
                // inside the worker's catch.
                XElement entry = new XElement(pair.Key);
                entry.Value = pair.Value;

                doc.Root.Add(entry);
            }

            doc.Save(fileStream);
        }
    }
}
