// Stand-in for DG.Tweening.LinkBehaviour (DOTween, asset store): what a tween linked to a GameObject does when the object changes state.
namespace DG.Tweening
{
    public enum LinkBehaviour
    {
        PauseOnDisable,
        PauseOnDisablePlayOnEnable,
        PauseOnDisableRestartOnEnable,
        PlayOnEnable,
        RestartOnEnable,
        KillOnDisable,
        KillOnDestroy,
        CompleteOnDisable,
        CompleteAndKillOnDisable,
        RewindOnDisable,
        RewindAndKillOnDisable
    }
}
