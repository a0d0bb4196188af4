// Stand-in for DG.Tweening.AxisConstraint (DOTween, asset store): restricts a vector tween to one axis.
using System;

namespace DG.Tweening
{
    [Flags]
    public enum AxisConstraint
    {
        None = 0,
        X = 2,
        Y = 4,
        Z = 8,
        W = 16
    }
}
