/*
 * Scrolls a material's main texture offset back and forth to sweep a shine across a UI Image or a
 * mesh. Start picks the material and the start and end offsets from the chosen direction. OnEnable
 * starts a looping coroutine that, after a first timeOffset wait, moves the offset along
 * scrollCurve, pauses for delay, and repeats. OnDisable stops the loop and zeroes the offset.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShineMatLoop : MonoBehaviour
{
    // Enum's
    private enum Direction {
        Left_Right,
        Right_Left,
        Top_Bottom,
        Bottom_Top
    }

    private enum Type {
        Image,
        Mesh
    }




    // Designer Variables
    [Header("Designer Variables")]
    [SerializeField] private Type type;
    [SerializeField] private Direction dir;
    [SerializeField] private float speed = 1.0f;
    [SerializeField] private float delay = 1.0f;
    [SerializeField] private AnimationCurve scrollCurve;
    [SerializeField] private float timeOffset;

    // Variables
    private Material mat = null;
    private Coroutine loopCo = null;
    private Vector2 startOffset = Vector2.zero;
    private Vector2 endOffset = Vector2.zero;
    private WaitForSeconds waiter = new WaitForSeconds(0);

    // Start
    private void Start() {

        // Get The Material
        switch (type) {
            // UI Image
            case Type.Image: {
                mat = GetComponent<Image>().material;
                break;
            }

            // Mesh Render
            case Type.Mesh: {
                // Renderer.material gives this renderer its own material instance, so the scroll
                // does not change other objects that share the material.
                mat = GetComponent<MeshRenderer>().material;
                break;
            }
        }

        // Calculate Direction
        switch (dir) {

            // Left & Right
            case Direction.Left_Right: {
                // Offsets are in texture units and are scaled by the texture scale in Loop.
                startOffset = new Vector2(1.0f, 0);
                endOffset   = new Vector2(-1.0f, 0);
                break;
            }

            // Right & Left
            case Direction.Right_Left: {
                startOffset = new Vector2(-1.0f, 0);
                endOffset   = new Vector2(1.0f, 0);
                break;
            }

            // Top -> Bottom
            case Direction.Top_Bottom: {
                startOffset = new Vector2(0.0f, -1);
                endOffset   = new Vector2(0.0f, 1);
                break;
            }

            // Bottom -> Top
            case Direction.Bottom_Top: {
                startOffset = new Vector2(0.0f, 1);
                endOffset   = new Vector2(0.0f, -1);
                break;
            }
        }

    }

    private void OnEnable() {
        // Rebuilt on each enable, so a delay changed in the inspector takes effect on the next
        // enable.
        this.waiter = new WaitForSeconds(this.delay);
        StartLoop();
    }

    private void OnDisable() {
        StopLoop();
        ResetTextureOffset();
    }



    // Start The Material Loop
    public void StartLoop() {

        // A second StartLoop while a loop is running does nothing.
        if (loopCo == null) {
            loopCo = StartCoroutine(Loop());
        }
    }



    // Stop The Material Loop
    public void StopLoop() {
        // Clearing loopCo lets the next OnEnable start a new loop.
        StopAllCoroutines();
        loopCo = null;
    }



    // Reset Texture Offset
    private void ResetTextureOffset() {
        if (mat != null) {
            mat.mainTextureOffset = Vector2.zero;
        }
    }



    // Scroll Coroutine
    private IEnumerator Loop() {

        // Setup
        float t        = 0.0f;
        float duration = 1.0f;

        yield return new WaitForSeconds(timeOffset);

        // mat is read only after the first wait, and by then Start has set it.
        Vector2 scale = mat.mainTextureScale;

        while (true) {

            // Update The Scroll
            t += Time.smoothDeltaTime * speed % 1;

            // Example: Left_Right with a texture scale of (2, 1) moves the offset from (2, 0) to
            // (-2, 0) along the curve.
            mat.mainTextureOffset = Vector2.Lerp(startOffset * scale, endOffset * scale, scrollCurve.Evaluate(t / duration));

            // Loop Has Finished, Create A New One
            if (t >= duration) {
                // The offset stays at the end of the sweep during the pause, then t restarts at 0.
                yield return this.waiter;
                t = 0.0f;
            }

            yield return null;
        }
    }
}
