namespace CyneRa.Legacy
{
    /// <summary>Localisation keys the code looks up by name (LanguageManager.GetTextValue).</summary>
    public class KeyReference
    {
        private static KeyReference _instance;

        public static KeyReference Instance
        {
            get { return _instance ?? (_instance = new KeyReference()); }
        }

        public string finish_adding_a_note = "finish_adding_a_note";
    }
}
