/*
 * Entry point: builds the game, enables debug keys, runs its loop, and disposes the game once Run
 * returns.
 */
using System;

namespace IndieEngine
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            using (IndieGame game = new IndieGame())
            {
                InputModule.Get.DebugKeysEnabled = true;
                game.Run();
            }
        }
    }
}
