/*
 * Screen controller that hides both the top and bottom HUD bars and otherwise runs
 * HUBScreenController's standard startup.
 */
using Rainier;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HUBAdventureSelectionController : HUBScreenController {

  protected override bool _showTopHud
  {
    get { return false; }
  }

  protected override bool _showBottomHud
  {
    get { return false; }
  }

  protected override void Start()
  {
    base.Start();
  }
}
