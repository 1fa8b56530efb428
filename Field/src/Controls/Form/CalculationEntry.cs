/*
 * A navigable form entry that holds a calculation expression as a public string.
 */
using Common.Controls.Form;

namespace Field.Controls.Form
{
    public class CalculationEntry : NavigateFormEntry
    {
        public string CalculationExpression;
    }
}
