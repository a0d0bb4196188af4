/*
 * Base for replay UI pages, with virtual no-op InitUI and SetDisplay hooks.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReplayUIBase : MonoBehaviour
    {
        public virtual void InitUI() { }
        public virtual void SetDisplay(bool to) { }
    }
}
