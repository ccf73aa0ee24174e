using Microsoft.Xna.Framework.Audio;

namespace IndieEngine
{
    /// <summary>
    /// Plays sound effects for the game. The last constructed instance is the one returned by Get.
    /// </summary>
    public class SoundModule
    {
        private static SoundModule instance;

        public static SoundModule Get
        {
            get
            {
                return instance;
            }
        }

        public SoundModule()
        {
            instance = this;
        }

        public void playSingleSound(SoundEffect sound)
        {
            sound.Play();
        }
    }
}
