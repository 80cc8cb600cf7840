/*
 * In the editor, outside play mode, each Update re-applies designer settings to the panel's child
 * UI while enablePanelEditor is set. It derives an icon colour and a half-transparent title bar
 * colour from mainCol, sets the title text and the icon sprite, and places the "new" and countdown
 * badges. The two text setters are public so runtime code can change badge text. An empty string
 * moves the badge's parent to its empty position, and any other text moves it to its text
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteAlways]
public class MainMenuPanel : MonoBehaviour
{
    [Header("Designer Variables")]
    [SerializeField] Color mainCol = Color.white;
    [SerializeField] string titleTxt = "TitleText";
    [SerializeField] Vector2 newEmptyPos = Vector2.zero;
    [SerializeField] Vector2 newTextPos = Vector2.zero;
    [SerializeField] Vector2 countdwnEmptyPos = Vector2.zero;
    [SerializeField] Vector2 countdwnTextPos = Vector2.zero;

    [Header("Internal References")]
    [SerializeField] bool enablePanelEditor;
    [SerializeField] Image iconObj;
    [SerializeField] Image[] titleBar;
    [SerializeField] TextMeshProUGUI titleObj;
    [SerializeField] TextMeshProUGUI newFlagObj;
    [SerializeField] TextMeshProUGUI countdownObj;

    [SerializeField] Sprite iconSprite;
    [SerializeField] string newTxt;
    [SerializeField] string countdownTxt;

    private void Update(){
        if (!Application.isPlaying) SetupPanel();
    }

    void SetupPanel(){
        if(enablePanelEditor) {
            Color.RGBToHSV(mainCol, out float h, out float s, out float v);
            // Keeps the hue, scales saturation to 60% and forces full brightness. For example, a
            // colour with saturation 0.5 and value 0.4 becomes saturation 0.3 and value 1.
            Color secondCol = Color.HSVToRGB(h, s * 0.6f, 1);
            Color barMask = new Color(
                mainCol.r, mainCol.g, mainCol.b, 0.5f);
            iconObj.sprite = iconSprite;
            iconObj.color = secondCol;
            foreach(Image thisBar in titleBar){
                thisBar.color = barMask;
            }
            titleObj.text = titleTxt;
            SetNewFlagTxt(newTxt);
            SetCountdownTxt(countdownTxt);
        }
    }

    public void SetNewFlagTxt(string newText){
        // The parent's RectTransform is moved, not the text object itself, so the whole badge
        // shifts.
        RectTransform newRT = newFlagObj.transform.parent.GetComponent<RectTransform>();
        newFlagObj.text = newText;
        // Only an exact empty string counts as empty. Null fails this test and uses newTextPos.
        if(newText == "") newRT.anchoredPosition = newEmptyPos; 
        else newRT.anchoredPosition = newTextPos;
    }

    public void SetCountdownTxt(string newText){
        RectTransform countdwnRT = countdownObj.transform.parent.GetComponent<RectTransform>();
        countdownObj.text = newText;
        if(newText == "") countdwnRT.anchoredPosition = countdwnEmptyPos; 
        else countdwnRT.anchoredPosition = countdwnTextPos;
    }
}
