// Stand-in for the engine's player: the host program that loads the first scene and runs the frames.
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Runs until the game quits, or for the number of frames given as the first argument; the game reads its
        /// own launch arguments (e.g. TurnOffTimers, CleDebugLogin) from the command line.
        /// </summary>
        public static int Main(string[] args)
        {
            int maxFrames = args.Length > 0 && int.TryParse(args[0], out int frames0) ? frames0 : int.MaxValue;
            SceneContent.StartGame();
            int frames = 0, languageStep = 0;
            while (!Engine.QuitRequested && frames < maxFrames)
            {
                Engine.Step();
                if (languageStep < 2 && SceneContent.AnswerLanguagePrompt(languageStep)) languageStep++;
                SceneContent.ReportHubScreen();
                SceneContent.PlayTutorial();
                // A frame takes time on a real player: the game's background work (loading on other threads) gets
                // its share before the next frame's time advances.
                System.Threading.Thread.Sleep(1);
                frames++;
            }
            Console.WriteLine($"Player: stopped after {frames} frames{(Engine.QuitRequested ? " (quit)" : "")}.");
            return 0;
        }
    }
}
