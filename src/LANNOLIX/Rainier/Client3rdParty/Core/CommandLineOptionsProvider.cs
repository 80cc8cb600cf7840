/*
 * Collects debug start-up options from the process command line and from debug-only calls, and
 * exposes them as flags and a custom deck for other systems to read. Initialize names the manager
 * and parses the arguments once; some arguments set flags, while others write PlayerPrefs keys and
 * save them. The setters and the parser carry Conditional("ENABLE_DEBUG"), so calls to them are
 * dropped when that symbol is undefined and the flags stay false. FindMatchComplete and
 * StartSavedStateComplete clear their flags once the requested action is done.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace LANNOLIX.Rainier.Client3rdParty.Core
{
    public class CommandLineOptionsProvider : ManagerSingleton<CommandLineOptionsProvider>
    {
        public SharedSDKUtils.DeckInfo CustomDeck
        {
            get;
            private set;
        }

        public bool CleDebugLogin
        {
            get;
            private set;
        }

        public bool FindMatch
        {
            get;
            private set;
        }

        public bool StartingSavedState
        {
            get;
            private set;
        }

        protected override IEnumerator Initialize()
        {
            managerId = "CommandLineOptionsProvider";
            ReadCommandLineArguments();
            yield return null;
        }

        [Conditional("ENABLE_DEBUG")]
        public void SetDeck(SharedSDKUtils.DeckInfo customDeck)
        {
            CustomDeck = customDeck;
        }

        [Conditional("ENABLE_DEBUG")]
        public void FindMatchAndStartSavedState()
        {
            FindMatch = true;
            StartingSavedState = true;
        }

        public void FindMatchComplete()
        {
            FindMatch = false;
        }

        public void StartSavedStateComplete()
        {
            StartingSavedState = false;
        }

        [Conditional("ENABLE_DEBUG")]
        void ReadCommandLineArguments()
        {
            string[] arguments = System.Environment.GetCommandLineArgs();

            // Index 0 is skipped because GetCommandLineArgs puts the program's own path there.
            for (int i = 1; i < arguments.Length; i++)
            {
                string argument = arguments[i];

                // Checks run in order and only the first match applies to an argument; for this
                // one, the text after the prefix is stored as the last saved game state.
                if (argument.StartsWith("CleSaveState="))
                {
                    string savedGameState = argument.Substring("CleSaveState=".Length);

                    UnityEngine.PlayerPrefs.SetString("LastSavedGameState", savedGameState);
                    UnityEngine.PlayerPrefs.Save();
                }
                else if (argument == "FindMatch")
                {
                    FindMatch = true;
                }
				else if (argument.Contains("ClePlayer1"))
				{
					// Contains matches the text anywhere in the argument, unlike the exact
					// comparisons used for FindMatch and TurnOffTimers.
					StartingSavedState = true;
				}
                else if (argument.Contains("CleDebugLogin"))
				{
					CleDebugLogin = true;
				}
				else if (argument == "TurnOffTimers")
				{
					// Writes fixed action-timer, auto-select and match-timer preferences in one
					// step and saves them.
					UnityEngine.PlayerPrefs.SetInt("prefsActionTimer", 0);
					UnityEngine.PlayerPrefs.SetInt("prefsAutoSelect", 1);
					UnityEngine.PlayerPrefs.SetInt("prefsMatchTimer", -1);
					UnityEngine.PlayerPrefs.Save();
				}
                else if (argument == "LoadBuiltCsv")
                {
                    UnityEngine.PlayerPrefs.SetInt("LocalizationBootstrapper.LoadBuiltCsv", 1);
                    UnityEngine.PlayerPrefs.Save();
                }
                else if (argument.Contains("serverEnvironment="))
                {
                    // Selects the server environment whose envName equals the argument with its
                    // prefix removed; for example, serverEnvironment=alpha looks for the entry
                    // named alpha.
                    LANNOLIX.Build.GameVersionInfo.instance.SetActiveEnv(LANNOLIX.Build.GameVersionInfo.instance.serverEnvs.Find(env => env.envName == argument.Replace("serverEnvironment=", "")));
                    UnityEngine.PlayerPrefs.Save();
                }
            }
        }
    }
}
