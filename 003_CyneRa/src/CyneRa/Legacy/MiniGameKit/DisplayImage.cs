/*
 * Passes the first atom's text, used as an image address, to the sender's BillBoardHandler. A
 * sender without one is left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandDisplayImage", order = 2)]
    public class DisplayImage : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var url = parameters[0].str;
            var handler = sender.GetComponent<BillBoardHandler>();
            if (handler)
                handler.GetImage(url);
        }
    }
}
