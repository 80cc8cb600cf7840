/*
 * Holds inspector references to a title bar Image and a scanlines material, plus a default colour
 * and a vertical offset shift speed. currOffset starts at zero, and Start has an empty body.
 */
using MatchLogic;
using MatchLogic.Systems;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;

public class TitleBarDisplay : MonoBehaviour
{
    [Header("Display References")]
    [SerializeField]
    private Image titleBar;

    [SerializeField]
    private Material scanlinesMat;

    [Header("Display Options")]
    [SerializeField]
    private Color defaultColor = Color.white;

    [SerializeField]
    private float verticalOffsetShiftSpeed = 1;

    private Vector2 currOffset = new Vector2(0, 0);

    void Start () {
		
	}
}
