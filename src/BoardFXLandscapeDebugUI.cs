/*
 * Builds a help and key-binding listing for a board FX debug scene, and keeps a reduced-FX toggle
 * in step with a debug board controller. UpdateKeyMapText writes a fixed header, then the
 * persistent and one-shot key maps as one "'key': name" line per entry, into an input field, and
 * focuses that field at the end of the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BoardFXLandscapeDebugUI : MonoBehaviour
{
    const string HelperHeader = "Press 'Esc' to hide UI\nHold Left Alt to play opponent side\nBackspace to disolve\nSpace to clear board\n\n";

    [SerializeField] private DebugBoard3dViewController debugBoardController = default;

    [SerializeField] private TMPro.TMP_InputField keyMapInputField = default;

    [SerializeField] private UnityEngine.UI.Toggle reducedFXToggle = default;

    private System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public void SetReducedFxToggle(bool isReducedFX, bool isSilentUpdate)
    {
        // A silent update sets the toggle without raising onValueChanged, so no listeners run.
        if(isSilentUpdate)
        {
            reducedFXToggle.SetIsOnWithoutNotify(isReducedFX);
        }
        else
        {
            reducedFXToggle.isOn = isReducedFX;
        }
    }

    public void OnReducedFXToggleChange()
    {
        debugBoardController.IsReducedFX = reducedFXToggle.isOn;
    }

    public void UpdateKeyMapText(Dictionary<char, string> _persistentKeymap, Dictionary<char, string> _oneShotKeymap)
    {
        if(!keyMapInputField) { return; }

        sb.Clear();
        sb.Append(HelperHeader);

        sb.Append("Persistent FX Keys\n");
        // All serves only as a foreach here; returning true keeps it from stopping early.
        _persistentKeymap.All((curKeyMap) =>
        {
            sb.Append($"'{curKeyMap.Key}': {curKeyMap.Value}\n");
            return true;
        });

        sb.Append("\n");

        sb.Append("One Shot FX Keys\n");
        _oneShotKeymap.All((curKeyMap) =>
        {
            sb.Append($"'{curKeyMap.Key}': {curKeyMap.Value}\n");
            return true;
        });

        keyMapInputField.text = sb.ToString();

        StartCoroutine(LateSelectKeyMap());
    }

    private IEnumerator LateSelectKeyMap()
    {
        // Selection waits until the end of the frame after the text is written.
        yield return new WaitForEndOfFrame();
        keyMapInputField.Select();
    }
}
