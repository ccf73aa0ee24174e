/*
 * Plays background music picked at random from named song sets through the XNA MediaPlayer. Each
 * new instance becomes the static Get instance and subscribes to MediaStateChanged, which records
 * the player state. Songs are added with AddSong and a set is chosen with SetCurrentSet. Each call
 * to update, given the elapsed time, starts a random song once playback has stopped and a short
 * timeout has run out. The output volume is the product of the user and game volumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Media;
using System.Windows.Forms;

namespace IndieEngine
{
	public class MusicModule
	{
		private class SongsSet
		{
			public string name;
			public List<Song> songs = new List<Song>();
		}
		private float gameMusicVolume = 1f;

		/// <summary>
		/// Starts at -1, which no clamped product can equal, so the first applyVolume always writes
		/// to MediaPlayer.
		/// </summary>
		private float volumeCache = -1f;

		private bool musicEnabled = true;
		public static MusicModule Get
		{
			get
			{
				return instance;
			}
		}
		public float UserMusicVolume
		{
			get
			{
				return userMusicVolume;
			}
			set
			{
				this.userMusicVolume = MathHelper.Clamp(value, 0f, 1f);
				applyVolume();
			}
		}
		public float GameMusicVolume
		{
			get
			{
				return gameMusicVolume;
			}
			set
			{
				this.gameMusicVolume = MathHelper.Clamp(value, 0f, 1f);
				applyVolume();
			}
		}
		public bool MusicEnabled
		{
			get
			{
				return musicEnabled;
			}
			set
			{
				// Switching music off sets the game volume to 0 instead of stopping playback, and
				// switching it on restores 1.
				GameMusicVolume = value ? 1 : 0;
				musicEnabled = value;
			}
		}
		public string PlayedNow
		{
			get
			{
				return playedNow;
			}
		}
		public int NumSongsSets
		{
			get
			{
				return songsSets.Count;
			}
		}
		public int CurrentSet
		{
			get
			{
				return currentSet;
			}
			set
			{
				currentSet = value;
			}
		}
		private Microsoft.Xna.Framework.Media.MediaState mediaState;
		private static MusicModule instance;
		private float musicFadeOut;
		private bool isFadeOutThreadWorking;
		private float musicChangeRequestedTimeout;
		private float userMusicVolume = 0.5f;
		private string playedNow = "";
		private List<SongsSet> songsSets = new List<SongsSet>();
		private int currentSet = -1;
		public MusicModule()
		{
			instance = this;
			MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(mediaPlayerMediaStateChanged);
		}
		public void AddSong(Song song, string setName)
		{
			// A set is created the first time its name is used, and names are compared
			// case-sensitively with Equals.
			if (songsSets.FirstOrDefault(set => set.name.Equals(setName)) == null)
			{
				songsSets.Add(new SongsSet());
				songsSets.Last().name = setName;
			}
			songsSets.First(set => set.name.Equals(setName)).songs.Add(song);
		}
		public void playRandomFromCurrentSet()
		{
			GameMusicVolume = 1f;
			MediaPlayer.IsRepeating = true;
			int i = CommonTools.Random.Next(songsSets[currentSet].songs.Count);
			try
			{
				MediaPlayer.Play(songsSets[currentSet].songs[i]);
			}
			catch (Exception)
			{
			}
			// The label is 1-based, so index 0 in set "Battle" gives "Battle 1".
			playedNow = songsSets[currentSet].name + " " + (i+1);
			// Until this counts down to zero, or a MediaStateChanged event resets it, update will
			// not start another song.
			musicChangeRequestedTimeout = 5f;
		}
		private void mediaPlayerMediaStateChanged(object sender, EventArgs e)
		{
			mediaState = MediaPlayer.State;
			musicChangeRequestedTimeout = 0;
		}
		public void update(float time)
		{
			musicChangeRequestedTimeout -= time;
			try
			{
				// The list is checked for being non-empty before it is indexed, and an
				// out-of-range CurrentSet throws into the catch below.
				if (CurrentSet != -1 && MediaPlayer.GameHasControl && mediaState == MediaState.Stopped && MusicEnabled && musicChangeRequestedTimeout <= 0 && songsSets.Count > 0 && songsSets[currentSet].songs.Count > 0)
				{
					playRandomFromCurrentSet();
				}
			}
			catch (Exception)
			{
			}
		}
		public void applyVolume()
		{
			// With user 0.5 and game 1 the volume is 0.35, and the 0.7 factor caps the output at
			// 0.7.
			float volume = userMusicVolume * gameMusicVolume * 0.7f;
			if (volume != volumeCache)
			{
				MediaPlayer.Volume = volume;
				volumeCache = volume;
			}
			isFadeOutThreadWorking = false;
		}
		public void SetCurrentSet(string setName)
		{
			// An empty name stops playback and clears the current set, while an unknown name
			// throws.
			if (setName != "")
			{
				for (int i = 0; i < songsSets.Count; i++)
				{
					if (songsSets[i].name.Equals(setName))
					{
						CurrentSet = i;
						return;
					}
				}
				throw new Exception("Song set not found!");
			}
			else
			{
				if (CurrentSet != -1)
				{
					this.CurrentSet = -1;
					this.musicFadeOut = 0f;
					MediaPlayer.Stop();
				}
			}
		}
	}
}
