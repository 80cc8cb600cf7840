// Stand-in for the TextMesh Pro package: TMP_InputField, whose text setter raises onValueChanged, with typed key presses (through onValidateInput), focus (a click or Select) and submit (the keyboard's Return while focused) events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private int m_CaretPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnValidateInput onValidateInput { get; set; }

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public int caretPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Math.Max(0, Math.Min(value, m_Text.Length));
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>A key press typed into the field: its character is appended at the caret.</summary>
        public void ProcessEvent(UnityEngine.Event e)
        {
            if (e != null && e.type == UnityEngine.EventType.KeyDown && e.character != '\0')
                Append(e.character);
        }

        /// <summary>A typed character passes the field's onValidateInput first, which may change it or drop it ('\0').</summary>
        protected virtual void Append(char input)
        {
            if (onValidateInput != null)
                input = onValidateInput(m_Text, caretPosition, input);
            if (input == '\0')
                return;
            int at = caretPosition;
            text = m_Text.Insert(at, input.ToString());
            caretPosition = at + 1;
        }

        /// <summary>A click focuses the field, as selecting it does.</summary>
        public void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        public override void Select()
        {
            base.Select();
            if (IsActive() && IsInteractable())
                isFocused = true;
        }

        /// <summary>The keyboard's Return submits a focused (single-line) field's text.</summary>
        private void Update()
        {
            if (isFocused && UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return))
                onSubmit.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            Select();
            isFocused = true;
        }

        public void ReleaseSelection()
        {
            isFocused = false;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject)
                es.SetSelectedGameObject(null);
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (value == m_Text)
                return;
            m_Text = value;
            caretPosition = m_CaretPosition;
            if (sendCallback)
                onValueChanged.Invoke(value);
        }
    }
}
