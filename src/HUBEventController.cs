/*
 * Screen controller whose activation defers entirely to HUBScreenController, passing along the
 * previous group.
 */
using Rainier;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HUBEventController : HUBScreenController
{

  public override void OnActivate(HUBGroupController prevGroup)
  {
    base.OnActivate(prevGroup);
  }
}
