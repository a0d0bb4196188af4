// Stand-in for Battlehub.RTHandles.OutlineManager (Battlehub Runtime Handles): the outline component of a camera; drawing is inert.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class OutlineManager : MonoBehaviour
    {
        public Camera Camera;
    }
}
