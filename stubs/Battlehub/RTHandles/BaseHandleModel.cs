// Stand-in for Battlehub.RTHandles.BaseHandleModel (Battlehub Runtime Handles): the drawn model of a handle; keeps its scale and margin.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class BaseHandleModel : MonoBehaviour
    {
        public float ModelScale { get; set; } = 1f;
        public float SelectionMargin { get; set; } = 1f;
    }
}
