/*
 * Declares a MonoBehaviour component with no members, so attaching it adds no behaviour.
 */
using CyneRa.Settings;
using UnityEngine;

namespace CyneRa.Components
{
    public class CycleLanguages : MonoBehaviour
    {
        
    }
}
