using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Interactive, interchangeable state contents of a button to help
/// differentiate button appearance based on gamestate while 
/// retaining the core button behaviors.
/// </summary>
internal enum buttonState
{
    /// <summary>
    /// The visual state of a button. All four states keep the same core button behaviour.
    /// </summary>
    normal,     //default Button
    highlight,  //hover state for button
    pressed,    //in cases of hold button, activate this state
    disabled    //inactive button
}
