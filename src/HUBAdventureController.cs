/*
 * Screen controller that adds nothing beyond HUBScreenController's startup.
 */
using Rainier;
using LANNOLIXEventDispatchAPI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HUBAdventureController : HUBScreenController {

  protected override void Start()
  {
    base.Start();
  }
}
