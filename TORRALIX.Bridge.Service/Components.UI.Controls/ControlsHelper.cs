namespace Components.UI.Controls
{
    public static class ControlsHelper
    {
        /// <summary>
        /// True only when the text has at least one non-whitespace character; null, empty and blank
        /// all give false.
        /// </summary>
        public static bool IsNOTNullOrEmptyOrEmptySpace(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
