/*
 * Plain value pair that ties a ViewShape to the group UID string it is being moved into.
 */
using CyneRa;
using CyneRa.Legacy;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Actions {
    public struct GroupChange
    {
        public ViewShape vs;
        public string groupUid;

        public GroupChange(ViewShape vs, string groupUid)
        {
            this.vs = vs;
            this.groupUid = groupUid;
        }
    }
}
