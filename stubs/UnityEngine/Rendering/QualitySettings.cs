// Stand-in for UnityEngine.QualitySettings (Unity engine): keeps the quality level and the values set; rendering is inert.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_Level = 3;

        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }
}
