/*
 * For a given client handler, starts a highlight of a game object looked up by id, or runs the
 * screenshot command instead when no object has that id. Execute first parses the color and width
 * string, so bad input throws before any lookup. The highlight runs as a coroutine on the runner,
 * and the command returns "Ok" without waiting for it to finish.
 */
using UnityEngine;

namespace Assets.AltUnityTester.AltUnityServer.Commands
{
    class AltUnityHighlightSelectedObjectCommand : AltUnityCommand
    {
        private long id;
        private string ColorAndWidth;
        private Vector2 size;
        /// <summary>
        /// Not used here; passed unchanged to the coroutine or the screenshot command.
        /// </summary>
        private AltClientSocketHandler handler;

        public AltUnityHighlightSelectedObjectCommand(long id, string colorAndWidth, Vector2 size, AltClientSocketHandler handler)
        {
            this.id = id;
            ColorAndWidth = colorAndWidth;
            this.size = size;
            this.handler = handler;
        }

        public override string Execute()
        {
            AltUnityRunner._altUnityRunner.LogMessage("HightlightObject with id: " + id);

            // Expected format is "r!!g!!b!!a!-!width"; for example "1!!0!!0!!1!-!2" gives opaque
            // red with width 2. Numbers are parsed with the invariant culture's decimal separator.
            var splittedColorAndWidth = ColorAndWidth.Split(new string[] { "!-!" }, System.StringSplitOptions.None);
            var colorString = splittedColorAndWidth[0].Split(new string[] { "!!" }, System.StringSplitOptions.None);
            var r = float.Parse(colorString[0], System.Globalization.CultureInfo.InvariantCulture);
            var g = float.Parse(colorString[1], System.Globalization.CultureInfo.InvariantCulture);
            var b = float.Parse(colorString[2], System.Globalization.CultureInfo.InvariantCulture);
            var a = float.Parse(colorString[3], System.Globalization.CultureInfo.InvariantCulture);
            Color color = new Color(r, g, b, a);
            // Parsing throws FormatException on non-numeric text. The indexes throw if the "!-!"
            // part is absent or fewer than four color parts are present.
            var width = float.Parse(splittedColorAndWidth[1], System.Globalization.CultureInfo.InvariantCulture);
            var gameObject = AltUnityRunner.GetGameObject(id);
            if (gameObject != null)
            {
                // The coroutine is owned by the runner object and continues on later frames after
                // Execute has returned.
                AltUnityRunner._altUnityRunner.StartCoroutine(AltUnityRunner._altUnityRunner.HighLightSelectedObjectCorutine(gameObject, color, width, size, handler));
            }
            else
            {
                // An unknown id still produces a response for the handler, with the same size but
                // no highlight.
                new AltUnityGetScreenshotCommand(size, handler).Execute();
            }
            // "Ok" only confirms that the request was dispatched, not that the highlight or
            // screenshot has completed.
            return "Ok";
        }
    }
}
