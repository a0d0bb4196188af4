namespace CyneRa.Helper
{
    public static class FileNameStringExtension
    {
        /// <summary>Keeps only letters, digits, '_', '-' and '.', so the text can be used in a file name.</summary>
        public static string RemoveSpecialCharacters(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var result = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
