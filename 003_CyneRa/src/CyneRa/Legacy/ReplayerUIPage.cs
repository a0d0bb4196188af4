/*
 * Replayer UI pages in declaration order, with StartUI first as zero.
 */
namespace CyneRa.Legacy
{
    public enum ReplayerUIPage {
        StartUI, LearnUI, ReplayUI, LearnFinishUI, RevealUI
    }
}
