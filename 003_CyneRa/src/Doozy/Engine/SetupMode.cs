/*
 * Setup presets by input style: basic, touch, mouse, controller, VR, advanced.
 */
namespace Doozy.Engine
{
    public enum SetupMode { Basic, Touch, Mouse, Controller, VR, Advanced }
}
