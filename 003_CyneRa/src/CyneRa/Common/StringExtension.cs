namespace CyneRa.Common
{
    public static class StringExtension
    {
        /// <summary>Wraps the text in a rich-text colour tag, for coloured log lines.</summary>
        public static string SetColor(this string text, string color)
        {
            return "<color=" + color + ">" + text + "</color>";
        }
    }
}
