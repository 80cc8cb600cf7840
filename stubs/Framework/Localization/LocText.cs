// Replacement for the maker's localization library: a component that shows a localized id (with format arguments) on its TextMeshPro text.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Localization
{
    public class LocText : MonoBehaviour
    {
        /// <summary>An id that stands for "no text".</summary>
        public const string Blank = "blank";

        public string startResourceId = "";

        private string currentId;
        private object[] formatArgs;
        private bool argsAreIds;
        private bool hasContent;

        public string resourceId => currentId;

        protected virtual void Awake()
        {
            LocalizationManager.LocaleChanged += Refresh;
        }

        protected virtual void Start()
        {
            if (!hasContent && !string.IsNullOrEmpty(startResourceId))
                SetTextByID(startResourceId);
        }

        protected virtual void OnDestroy()
        {
            LocalizationManager.LocaleChanged -= Refresh;
        }

        public void SetTextByID(string id)
        {
            Set(id, null, false);
        }

        public void SetTextByIDFormat(string id, params object[] args)
        {
            Set(id, args, false);
        }

        /// <summary>The arguments are ids themselves, localized before they are put into the text.</summary>
        public void SetTextByIDFormatIDs(string id, params string[] argIds)
        {
            Set(id, argIds, true);
        }

        public void SetTextDirect(string text)
        {
            currentId = null;
            formatArgs = null;
            hasContent = true;
            Show(text ?? "");
        }

        public void ClearText()
        {
            currentId = null;
            formatArgs = null;
            hasContent = true;
            Show("");
        }

        public Graphic GetGraphic() => GetComponent<Graphic>();

        /// <summary>The text's layout inputs; the stand-in measures no glyphs, so recalculating keeps the sizes set on the text.</summary>
        public class TextLayout
        {
            public TextLayout(TMP_Text text)
            {
                this.text = text;
            }

            public TMP_Text text { get; }

            public void CalculateLayoutInputHorizontal()
            {
            }

            public void CalculateLayoutInputVertical()
            {
            }
        }

        public TextLayout GetLayoutElement()
        {
            TMP_Text text = GetComponent<TMP_Text>();
            return text ? new TextLayout(text) : null;
        }

        public bool HasLayoutElement() => GetComponent<TMP_Text>();

        private void Set(string id, object[] args, bool idsAsArgs)
        {
            currentId = id;
            formatArgs = args;
            argsAreIds = idsAsArgs;
            hasContent = true;
            Refresh();
        }

        private void Refresh()
        {
            if (!this || currentId == null)
                return;
            if (currentId == Blank)
            {
                Show("");
                return;
            }
            LocalizationManager manager = LocalizationManager.Instance;
            string text = manager ? manager.GetString(currentId) : currentId;
            if (formatArgs != null && formatArgs.Length > 0)
            {
                object[] args = formatArgs;
                if (argsAreIds)
                    args = Array.ConvertAll(formatArgs, a => manager ? manager.GetString(a as string) : a);
                try
                {
                    text = string.Format(text, args);
                }
                catch (FormatException)
                {
                }
            }
            Show(text);
        }

        private void Show(string text)
        {
            TMP_Text target = GetComponent<TMP_Text>();
            if (target)
                target.text = text;
        }
    }

    /// <summary>A value paired with the localized id that labels it.</summary>
    [Serializable]
    public class LocTextBundle<T>
    {
        public T value;
        public string locId;
    }
}
