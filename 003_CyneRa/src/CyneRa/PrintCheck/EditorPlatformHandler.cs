/*
 * A MonoBehaviour singleton that holds shared platform-cut state: overlay renderers keyed by int,
 * a cached MCutInput, a base trigger and a grid object. The first instance to wake becomes
 * Instance.
 */
using System.Collections.Generic;
using MCut_Dotnet;
using UnityEngine;

namespace CyneRa.PrintCheck
{
    public class EditorPlatformHandler : MonoBehaviour
    {
        public static EditorPlatformHandler Instance;
        
        public Dictionary<int, MeshRenderer> OverlayDictionary { get; set; } = new Dictionary<int, MeshRenderer>();
        public MCutInput CachedCutInput { get; set; }
        public PlatformCutBaseTrigger PlatformCutBaseTrigger;
        
        public GameObject PlatformCutGrid;

        void Awake()
        {
            // On a duplicate, only this component is destroyed and not its GameObject. The return
            // keeps Instance pointing at the first one.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }
    }
}
