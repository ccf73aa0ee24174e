// Stand-in for XNA 4.0 on this host: the audio device. There is no sound output here: a sound effect plays
// silently and the media player keeps its state without playing anything.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels
    {
        Mono = 1
    }

    public class SoundEffect : IDisposable
    {
        public SoundEffect(byte[] buffer, int sampleRate, AudioChannels channels)
        {
        }

        private bool isDisposed;

        /// <summary>
        /// Plays nothing audible; as in XNA, a disposed effect throws.
        /// </summary>
        public bool Play()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("SoundEffect");
            }

            return true;
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing
    }

    /// <summary>
    /// A song is only ever handed to the silent media player here, so it keeps nothing.
    /// </summary>
    public class Song
    {
        private Song()
        {
        }

        public static Song FromUri(string name, Uri uri)
        {
            return new Song();
        }
    }

    public static class MediaPlayer
    {
        private static MediaState state = MediaState.Stopped;

        public static event EventHandler<EventArgs> MediaStateChanged;

        public static MediaState State
        {
            get { return state; }
        }

        public static float Volume { get; set; }

        public static bool IsRepeating { get; set; }

        /// <summary>
        /// No other program plays music here.
        /// </summary>
        public static bool GameHasControl
        {
            get { return true; }
        }

        public static void Play(Song song)
        {
            SetState(MediaState.Playing);
        }

        public static void Stop()
        {
            SetState(MediaState.Stopped);
        }

        private static void SetState(MediaState newState)
        {
            state = newState;
            if (MediaStateChanged != null)
            {
                MediaStateChanged(null, EventArgs.Empty);
            }
        }
    }
}
