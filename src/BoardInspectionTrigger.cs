/*
 * Component whose one method asks the MatchManager singleton to open board inspection.
 */
using UnityEngine;

public class BoardInspectionTrigger : MonoBehaviour
{
    public void OpenBoardInspection()
    {
        MonoSingleton<MatchManager>.instance.OpenBoardInspection();
    }
}
