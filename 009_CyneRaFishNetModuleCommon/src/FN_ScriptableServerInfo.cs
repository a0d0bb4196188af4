/*
 * Editor asset holding one ServerInfo (name, address, port, address type) so connection details
 * can be set as a project asset.
 */
using UnityEngine;

namespace CyneRa.FishNetModule.Common
{
    /// <summary>
    /// Serving for ip address saving
    /// </summary>
    [CreateAssetMenu(fileName = "FN_ScriptableServerInfo", menuName = "CyneRa/FishNetModule/FN_ScriptableServerInfo", order = 1)]
    public class FN_ScriptableServerInfo : ScriptableObject
    {
        [SerializeField]
        public ServerInfo serverInfo;
    }
}
