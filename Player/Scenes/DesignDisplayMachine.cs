using System.Collections.Generic;
using Custom.PriorityEventService;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The design display machine prefab (CyneRa.Common.DesignDisplayFSM), as the outfit loader's part templates and the
    /// planet's designs hold it: idle, then the queue preload (the design from the gateway), mesh combine and LOD (the
    /// common states, or the planet's own kinds of them, which take the device memory table), and dispose. Without an LOD
    /// template the LOD state gives the combined mesh an object of its own. The parent is an inactive holder, as prefabs
    /// are not live objects; the states' templates stand beside the machine there.
    /// </summary>
    public static class DesignDisplayMachine
    {
        const string Common = "CyneRa.Common.";

        public static GameObject Template(Transform parent, Camera camera = null, GameObject standaloneLODTemplate = null, ScriptableObject memoryTable = null,
                                          string preloadType = Common + "DesignDisplayState_Preload", string combineType = Common + "DesignDisplayState_EasyMeshCombiner",
                                          string lodType = Common + "DesignDisplayState_MantisLOD")
        {
            var template = Make("DesignDisplayFSM", parent);
            var holder = Make("DesignDisplayStateTemplates", parent).transform;
            var idle = State(holder, Common + "DesignDisplayState_Idle");
            var preload = State(holder, preloadType);
            var combine = State(holder, combineType);
            var lod = State(holder, lodType);
            TrySet(lod, "_standaloneLODTemplate", standaloneLODTemplate);
            var dispose = State(holder, Common + "DesignDisplayState_Dispose");
            foreach (var state in new[] { combine, lod })
            {
                try { if (memoryTable != null && state != null) Set(state, "_deviceMemorySizeTable", memoryTable); }
                catch (System.MissingMemberException) { } // (the common states have none)
            }

            var fsm = Add(template, "CyneRa.Common.DesignDisplayFSM");
            if (fsm == null) return template;
            TrySet(fsm, "_runtimeStateRoot", Make("RuntimeStates", template.transform).transform);
            TrySet(fsm, "_localDataBlackBoardTemplate", ScriptableObject.CreateInstance<DataBlackboard>());
            TrySet(fsm, "_useClonedBlackBoardTemplate", true);
            TrySet(fsm, "_localEventNotifierTemplate", ScriptableObject.CreateInstance<EventNotifier>());
            var states = new List<Component> { idle, preload, combine, lod, dispose };
            states.RemoveAll(s => s == null);
            TrySet(fsm, "_stateTemplateDictionary", states);
            TrySet(fsm, "_candidateStateQueue", new List<Component> { preload, combine, lod });
            TrySet(fsm, "_defaultStateTemplate", idle);
            TrySet(fsm, "_errorStateTemplate", idle);
            TrySet(fsm, "_targetCamera", camera);
            return template;
        }

        static Component State(Transform holder, string typeName)
        {
            return Add(Make(typeName.Substring(typeName.LastIndexOf('.') + 1), holder), typeName);
        }
    }
}
