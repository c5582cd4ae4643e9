/*
 * Increments or decrements a label string by handing it to an IncrementableField with
 * auto-increment on.
 */
using Cybevel.Field;

namespace Cybevel.Core.Utility;

public static class StringIncrementExtension
{
    public static string Increment(this string stringToIncrement)
    {
        var field = new IncrementableField()
        {
            bAutoIncrement = true,
            Text = stringToIncrement,
        };
        string result = field.InitLabelInc();
        // If InitLabelInc returns the input unchanged, NextLabel supplies the result; otherwise
        // the initialised text itself is returned.
        if (result == stringToIncrement)
        {
            return field.NextLabel();
        }
        return result;

    }

    public static string Decrement(this string stringToDecrement)
    {
        var field = new IncrementableField()
        {
            bAutoIncrement = true,
            Text = stringToDecrement,
        };
        // The field steps back one label, then UninitLabelInc is applied to that result through
        // the shared Text property.
        field.Text = field.PreviousLabel();
        field.Text = field.UninitLabelInc();
        return field.Text;
    }
}
