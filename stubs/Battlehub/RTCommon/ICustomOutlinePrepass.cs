// Stand-in for Battlehub.RTCommon.ICustomOutlinePrepass (Battlehub Runtime Editor): a component that draws its own outline prepass.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface ICustomOutlinePrepass
    {
        Renderer GetRenderer();
    }
}
