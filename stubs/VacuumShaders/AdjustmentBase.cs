// Stand-in for VacuumShaders.TextureAdjustments.AdjustmentBase (VacuumShaders Texture Adjustments): one pixel adjustment of a TextureAdjustments.RenderAll pass.
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    public abstract class AdjustmentBase
    {
        public bool enabled = true;
        public bool isEnabled { get { return enabled; } set { enabled = value; } }

        public abstract Color Apply(Color pixel);
    }
}
