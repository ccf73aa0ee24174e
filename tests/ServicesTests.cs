/*
 * Checks the storage, music, sound and platform modules on the running test game. Storage calls
 * work in the background, so each test polls IsWorking until it clears before making the next
 * call; a call made while it is set is dropped. The music test restores the shared player state in
 * a finally block, because every test shares the one game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace IndieEngine.Tests
{
    /// <summary>
    /// Save data, music, sound and the platform, on the stand-in's devices.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// Polls every 5 ms with no time limit, so a save or load that never finishes hangs the
        /// test.
        /// </summary>
        static void WaitForStorage()
        {
            while (StorageModule.Get.IsWorking)
            {
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void SavedDataLoadsBackFromTheCommonAndThePlayersFile()
        {
            TestGame.Reset();
            StorageModule storage = StorageModule.Get;
            StorageData settings = new StorageData();
            settings.StoreValue("name", "Ada");
            settings.StoreValue("level", 7);
            settings.StoreValue("volume", 0.75f);
            settings.StoreValue("time", 123.25);
            settings.StoreValue("music", true);
            // true writes the common file and false the player's file; the two keep separate
            // values for level, 7 and 3.
            storage.SaveData(settings, true);
            WaitForStorage();
            StorageData game = new StorageData();
            game.StoreValue("level", 3);
            storage.SaveData(game, false);
            WaitForStorage();

            storage.LoadData(true);
            WaitForStorage();
            StorageData loaded = storage.StorageData;
            Assert.Equal("Ada", loaded.GetStringValue("name", null));
            Assert.Equal(7, loaded.GetIntValue("level", 0));
            Assert.Equal(0.75f, loaded.GetFloatValue("volume", 0));
            Assert.Equal(123.25, loaded.GetDoubleValue("time", 0));
            Assert.True(loaded.GetBoolValue("music", false));
            // A key holding a string, read as an int, gives the default, as does a missing key.
            Assert.Equal(-1, loaded.GetIntValue("name", -1));
            Assert.Equal(-1, loaded.GetIntValue("missing", -1));

            storage.LoadData(false);
            WaitForStorage();
            Assert.Equal(3, storage.StorageData.GetIntValue("level", 0));
            // StorageDevice.RootDirectory is the fresh temp folder TestGame chose, so this file
            // can only come from this run.
            Assert.True(File.Exists(Path.Combine(StorageDevice.RootDirectory, storage.ApplicationName + "Saves", "_gamer.sav")));
        }

        [Fact]
        public void ACallWhileStorageIsWorkingIsDropped()
        {
            TestGame.Reset();
            StorageData first = new StorageData();
            first.StoreValue("turn", 1);
            StorageData second = new StorageData();
            second.StoreValue("turn", 2);

            StorageModule.Get.SaveData(first, true);
            // The first save is still running, so the second call is ignored and the later load
            // returns turn 1.
            Assert.True(StorageModule.Get.IsWorking);
            StorageModule.Get.SaveData(second, true);
            WaitForStorage();
            StorageModule.Get.LoadData(true);
            WaitForStorage();

            Assert.Equal(1, StorageModule.Get.StorageData.GetIntValue("turn", 0));
        }

        [Fact]
        public void TheCurrentSetPlaysAtRandomWhenThePlayerHasStopped()
        {
            TestGame.Reset();
            MusicModule music = MusicModule.Get;
            music.AddSong(Song.FromUri("calm", new Uri("file:///music/calm.ogg")), "set");
            music.AddSong(Song.FromUri("wild", new Uri("file:///music/wild.ogg")), "set");
            try
            {
                music.SetCurrentSet("set");
                TestGame.Frames(1);
                // The pattern accepts either song, since the pick is random.
                Assert.Matches("^set [12]$", music.PlayedNow);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.Equal(0.5f * 0.7f, MediaPlayer.Volume, 4);

                // Disabling music mutes the player at once; an empty set stops it, and an unknown
                // set name throws a plain Exception.
                music.MusicEnabled = false;
                Assert.Equal(0f, MediaPlayer.Volume);
                music.SetCurrentSet("");
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                Assert.Throws<Exception>(() => music.SetCurrentSet("loud"));
            }
            finally
            {
                // Puts back an empty set and enabled music for later tests.
                music.SetCurrentSet("");
                music.MusicEnabled = true;
            }
        }

        [Fact]
        public void ASingleSoundReachesTheSoundEffect()
        {
            TestGame.Reset();
            // A 100-byte mono buffer at 22050 Hz is enough to build a SoundEffect.
            SoundEffect sound = new SoundEffect(new byte[100], 22050, AudioChannels.Mono);
            SoundModule.Get.playSingleSound(sound);

            sound.Dispose();
            // Once the effect is disposed, playSingleSound throws ObjectDisposedException, which
            // shows the call reaches the SoundEffect itself.
            Assert.Throws<ObjectDisposedException>(() => SoundModule.Get.playSingleSound(sound));
        }

        [Fact]
        public void ThePlatformIsAPcWithoutPadAndBuyingOpensTheStorePageButUnlocksNothing()
        {
            TestGame.Reset();
            Assert.True(PlatformModule.IsPC);
            Assert.False(PlatformModule.IsXbox);
            Assert.False(PlatformModule.IsUsingGamePad);
            // Names follow the controller: the keyboard controller, a pad controller and null each
            // give a different name.
            Assert.Equal("Keyboard Player", PlatformModule.GetGamerName(InputModule.Get.MainController));
            Assert.Equal("Pad2 Player", PlatformModule.GetGamerName(new Controller(Controller.ControllerType.Pad2)));
            Assert.Equal("AI Player", PlatformModule.GetGamerName(null));

            // The system's opener hands a web address to $BROWSER, here a script that writes it down.
            string folder = Path.Combine(Path.GetTempPath(), "ServicesTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string browser = Path.Combine(folder, "browser");
            string opened = Path.Combine(folder, "opened");
            // The script writes its first argument into the opened file; chmod marks it executable
            // before BROWSER points at it.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", browser);

            PlatformModule.buy(PlayerIndex.One);

            // Waits up to 200 x 50 ms = 10 s for the script, which runs in another process, to
            // write its file.
            for (int i = 0; i < 200 && !File.Exists(opened); i++)
            {
                Thread.Sleep(50);
            }
            Assert.StartsWith("http://www.maker.example/", File.ReadAllText(opened));
            // Opening the store page leaves the full game locked.
            Assert.False(PlatformModule.IsFullGameUnlocked);
            Directory.Delete(folder, true);
        }
    }
}
