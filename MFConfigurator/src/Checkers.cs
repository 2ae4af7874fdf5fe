using System.Windows.Forms;

namespace QuadSensor_Configurator
{
    /// <summary>
    /// Checks what the user typed into a control, showing a problem with an ErrorProvider.
    /// </summary>
    internal static class Checkers
    {
        /// <summary>
        /// Checks a text box: a required text must not be empty.
        /// </summary>
        /// <returns><c>true</c> if the text is fine (the error is cleared), <c>false</c> if not (the error is shown).</returns>
        public static bool Text(Control c, ErrorProvider errorProvider, bool required)
        {
            // An optional control always passes, whatever its text.
            if (required && string.IsNullOrEmpty(c.Text))
            {
                errorProvider.SetError(c, "Please enter a value.");
                return false;
            }
            // An empty string clears any error icon left by an earlier failed check.
            errorProvider.SetError(c, "");
            return true;
        }
    }
}
