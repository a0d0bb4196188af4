// Stand-in for LorleVia.EasyGridBuilderPro.MultiGridManager (Easy Grid Builder Pro): the grid builders under it, the active one first.
using System.Collections.Generic;
using UnityEngine;

namespace LorleVia.EasyGridBuilderPro
{
    public class MultiGridManager : MonoBehaviour
    {
        public static MultiGridManager Instance { get; private set; }

        public List<EasyGridBuilderPro> easyGridBuilderProList = new List<EasyGridBuilderPro>();
        public EasyGridBuilderPro activeGridSystem;

        void Awake()
        {
            Instance = this;
            if (easyGridBuilderProList.Count == 0) easyGridBuilderProList.AddRange(GetComponentsInChildren<EasyGridBuilderPro>());
            if (activeGridSystem == null && easyGridBuilderProList.Count > 0) activeGridSystem = easyGridBuilderProList[0];
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
