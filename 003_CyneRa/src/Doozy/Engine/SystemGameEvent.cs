/*
 * Built-in system events: activate loaded scenes, quit application, back.
 */
namespace Doozy.Engine
{
    public enum SystemGameEvent { ActivateLoadedScenes, ApplicationQuit, Back }
}
