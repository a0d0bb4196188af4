using System;
using UnityEngine;

namespace CyneRa.Legacy
{
    //No default needs to be inverse of the tool number stored at start of design string
    public enum ShapeUIType {
        /// <summary>
        /// BendIcon and BendCenterIcon are obsolete but kept, so the values of the members after
        /// them do not shift.
        /// </summary>
        None, MenuIcon, MenuBooleanIcon, [Obsolete("Bend isn't used.")] BendIcon, IntersectIcon, SubtractIcon, SnappingIcon,
        GroupIcon, OptionScaleIcon, ApplyBooleanIcon, FlipIcon, DuplicateIcon, CaptureIcon, DeleteIcon, RotateIcon,
        ScaleIcon, ShearIcon, ExtrudeIcon, RaiseIcon, MoveIcon,
        [Obsolete("Bend isn't used.")]
        BendCenterIcon,
        MoveHintIcon, MoveLeftIcon, MoveRightIcon, MoveUpIcon, MoveDownIcon
    }
}
