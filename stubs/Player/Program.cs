// Stand-in for the engine's player: the host program that starts the game's first scene and runs its frames.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Player: start-up comes with GameManager.");
            return 0;
        }
    }
}
