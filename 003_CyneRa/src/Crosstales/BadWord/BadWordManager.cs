// Stand-in for Crosstales.BadWord.BadWordManager (Bad Word Filter, asset store; beside its ManagerMask in this part): the scene's bad-word filter component; its word lists are not in the source (see MultiManager).
using UnityEngine;

namespace Crosstales.BadWord
{
    public class BadWordManager : MonoBehaviour
    {
    }
}
