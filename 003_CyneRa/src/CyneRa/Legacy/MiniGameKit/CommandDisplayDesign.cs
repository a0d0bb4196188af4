/*
 * Shows a design, named by the first atom's text, on the sender. A character sender instead takes
 * that design as its avatar look. Any other sender gets a child object holding a DesignDisplay,
 * one per design name, which is rebuilt only while the existing one is still in the ItemToBuild
 * state. Each new display is scaled and rotated for the active game type and added to the game's
 * displayedDesigns.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandDisplayDesign", order = 3)]
    public class CommandDisplayDesign : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var character = sender.GetComponent<MECharacter>();
            if (character != null)
            {
                character.LoadAvatarLook(parameters[0].str);
                return;
            }
            var displayName = "DesignDisplay-" + parameters[0].str;
            var existing = sender.transform.Find(displayName);
            var refreshExisting = false;
            // An existing display in any other state is left untouched and nothing further
            // happens.
            if (existing != null && existing.gameObject.GetComponent<DesignDisplay>().state == DesignDisplay.State.ItemToBuild)
            {
                refreshExisting = true;
            }
            
            if (existing == null || refreshExisting)
            {
                // When refreshing, the old child is dropped from the game's list and destroyed
                // before the new one is made.
                if (refreshExisting)
                {
                    var oldDisplay = existing.gameObject.GetComponent<DesignDisplay>();
                    GameMaker.Instance.ActiveGame.displayedDesigns.Remove(oldDisplay);
                    Destroy(existing.gameObject);
                }
                GameObject newDesignDisplay = new GameObject(displayName);
                // Position is set before parenting, and SetParent keeps the world position, so the
                // child sits exactly on the sender whatever the sender's scale.
                newDesignDisplay.transform.position = sender.transform.position;
                newDesignDisplay.transform.SetParent(sender.transform, true);
                DesignDisplay designDisplay = newDesignDisplay.AddComponent<DesignDisplay>();
                // Planet games show the design at full local scale, turned by (90, 0, 180); other
                // games shrink it to a tenth with no rotation.
                if (GameMaker.Instance.ActiveGame is PlanetMaker)
                {
                    designDisplay.planetDesign = true;
                    newDesignDisplay.transform.localScale = Vector3.one;
                    newDesignDisplay.transform.localEulerAngles = new Vector3(90, 0, 180);
                }
                else
                {
                    newDesignDisplay.transform.localScale = Vector3.one * 0.1f;
                    newDesignDisplay.transform.localRotation = Quaternion.identity;
                }
                
                // The sender must carry a Script component, whose OnDesignLoaded is passed to
                // DisplayDesign as the load callback.
                var s = sender.GetComponent<Script>();

                designDisplay.DisplayDesign(parameters[0].str, System.DateTime.MaxValue,
                    LayerMask.NameToLayer("Shapes"),
                    false, s.OnDesignLoaded, true, true);

                // Every display made here is recorded on the active game.
                GameMaker.Instance.ActiveGame.displayedDesigns.Add(designDisplay);
            }
        }
    }
}
