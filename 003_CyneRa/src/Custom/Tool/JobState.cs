/*
 * Job outcome; None is zero, the default before cancel or completion.
 */
namespace Custom.Tool
{
    public enum JobState { None, Cancelled, Completed }
}
