using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    // Job 35, at the preview's drag-to-rotate of the selected deck box. Not yet moved up to
    // HUBDeckCustomizationController.SelectItemByID/ShowPurchaseUI: its Initialize and SetupForDeck dereference some
    // 25 scene references (scroller and row prefab, the three item loaders, object-animation rig, purchase drawer and
    // cost display, category toggles) that a test has yet to build.
    public class DeckCosmeticsTests : EngineTest
    {
        [Fact]
        public void SelectedDeckBoxSpinsAndTurnsAgainstTheDrag()
        {
            var rotator = new GameObject("Preview").AddComponent<DeckCustomizationDragToRotate>();
            var box = new GameObject("DeckBox").transform;
            rotator.hasPassiveRotation = true;
            rotator.passiveRotationSpeed = 30f;
            Engine.RunFrames(60);
            Assert.Equal(0f, box.localEulerAngles.y);

            rotator.SetSelectedObj(box);
            Engine.RunFrames(60);
            Assert.Equal(30f, box.localEulerAngles.y, 1);

            var drag = new PointerEventData(null) { delta = new Vector2(-20f, 50f) };
            rotator.canDragRotate = true;
            rotator.OnBeginDrag(drag);
            rotator.OnDrag(drag);
            Engine.RunFrames(60);
            Assert.Equal(50f, box.localEulerAngles.y, 1);

            rotator.OnEndDrag(drag);
            rotator.canDragRotate = false;
            rotator.OnDrag(drag);
            Engine.RunFrames(60);
            Assert.Equal(80f, box.localEulerAngles.y, 1);
        }
    }
}
