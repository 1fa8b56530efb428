/*
 * Carries a text edit into OnTextChanged and out through TextValueChanged, with whether editing
 * finished.
 */
namespace Field.Controls.Form
{
    public class RegistrationItemTextData
    {
        public string NewTextValue { get; set; }
        public bool TextIsCompleted { get; set; }
    }
}
