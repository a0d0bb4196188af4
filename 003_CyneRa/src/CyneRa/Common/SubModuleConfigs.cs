/*
 * Data holders for switching submodules: a name with an untyped payload, and the settings for an
 * advanced module entry, including optional pre- and post-processing callbacks.
 */
using System;
using Sketch.Core;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Common
{
    [Serializable]
    public class SubModuleConfigs
    {
        public string subModuleName;
        public object subModuleData;

        public SubModuleConfigs(string name, object data)
        {
            subModuleName = name;
            subModuleData = data;
        }
    }
    
    [Serializable]
    public class AdvanceModuleConfig
    {
        public bool isEnable;
        public SketchModularEntryType entryType;
        public AdvanceModuleMode moduleMode;
        public DesignInfo targetDesign;
        /// <summary>
        /// Saving is allowed unless a caller turns it off.
        /// </summary>
        public bool allowSave = true;

        public System.Action<object> preProcessAction;
        public System.Action<object> postProcessAction;

        public AdvanceModuleConfig() {}
    }
}
