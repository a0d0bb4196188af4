// Stand-in for NGS.AdvancedCullingSystem.Dynamic.DC_SourceSettings (NGS Advanced Culling System): marks a renderer as a culling source; culling is inert.
using UnityEngine;

namespace NGS.AdvancedCullingSystem.Dynamic
{
    public class DC_SourceSettings : MonoBehaviour
    {
    }
}
