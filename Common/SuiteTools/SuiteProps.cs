/*
 * Static UI helpers: string lookup with the key as fallback, and Windows Forms message boxes.
 */
using System.Resources;
using System.Windows.Forms;

namespace Common.SuiteTools
{
    public static class SuiteProps
    {
        /// <summary>
        /// The suite's localized strings; none until the suite sets them.
        /// </summary>
        public static ResourceManager Strings { get; set; }

        public static string ResourceStringOrDefault(string key)
        {
            // With no Strings set or a missing key, the key itself comes back; NoahSession's
            // description for Audiometry is then "Audiometry".
            return Strings?.GetString(key) ?? key;
        }

        public static void WinMessageBox(string text)
        {
            MessageBox.Show(text);
        }

        public static void ErrorMessageBox(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
