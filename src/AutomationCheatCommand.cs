/*
 * Command built from split request parts. The array needs at least two elements, because the
 * second is kept as the cheat name. Execute replies with the runner's not-found error string.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

class AutomationCheatCommand : AltUnityCommand
{
    string CheatName;
    string[] CheatParameter;

    public AutomationCheatCommand(string[] cheatParameters)
    {

        CheatName = cheatParameters[1];
        CheatParameter = cheatParameters;
    }

    public override string Execute()
    {
        var message = AltUnityRunner._altUnityRunner.errorNotFoundMessage;
        switch (CheatName)
        {
        }
        message = AltUnityRunner._altUnityRunner.errorNotFoundMessage;

        return message;

    }
}
