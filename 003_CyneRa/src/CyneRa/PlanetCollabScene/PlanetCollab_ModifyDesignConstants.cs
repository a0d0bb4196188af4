/*
 * Event names for the design modification controls: swapping the tool, resetting or setting each
 * of the X, Y and Z fields, undo, redo, and two exit actions. Each value repeats its constant
 * name.
 */
namespace CyneRa.PlanetCollabScene
{
    public static class PlanetCollab_ModifyDesignConstants
    {
        public const string PlanetCollab_Planet_ModifyDesignSwapTool = "PlanetCollab_Planet_ModifyDesignSwapTool";
        /// <summary>
        /// There is one reset key per axis, separate from the per-axis field keys that follow.
        /// </summary>
        public const string PlanetCollab_Planet_ModifyDesignResetXField = "PlanetCollab_Planet_ModifyDesignResetXField";
        public const string PlanetCollab_Planet_ModifyDesignResetYField = "PlanetCollab_Planet_ModifyDesignResetYField";
        public const string PlanetCollab_Planet_ModifyDesignResetZField = "PlanetCollab_Planet_ModifyDesignResetZField";
        public const string PlanetCollab_Planet_ModifyDesignXField = "PlanetCollab_Planet_ModifyDesignXField";
        public const string PlanetCollab_Planet_ModifyDesignYField = "PlanetCollab_Planet_ModifyDesignYField";
        public const string PlanetCollab_Planet_ModifyDesignZField = "PlanetCollab_Planet_ModifyDesignZField";
        public const string PlanetCollab_Planet_ModifyDesignUndoAction = "PlanetCollab_Planet_ModifyDesignUndoAction";
        public const string PlanetCollab_Planet_ModifyDesignRedoAction = "PlanetCollab_Planet_ModifyDesignRedoAction";
        /// <summary>
        /// Save-and-exit and plain exit are separate keys, so each exit path has its own name.
        /// </summary>
        public const string PlanetCollab_Planet_ModifyDesignSaveAndExitAction = "PlanetCollab_Planet_ModifyDesignSaveAndExitAction";
        public const string PlanetCollab_Planet_ModifyDesignExitAction = "PlanetCollab_Planet_ModifyDesignExitAction";
    }
}
