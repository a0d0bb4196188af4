/*
 * Manages one event type's group of actions in the play panel. AddNewAction marks this group in
 * the static SelectedPlayActionGroup and opens the add-action panel. A click there calls back into
 * ActionAdded, which adds a row, grows the background and, for commands only, stores the command
 * on the selected item through PlanetManager. LoadCommands rebuilds the rows from an item state's
 * atoms, keeping only events whose name matches eventType. It cycles the colour schemes across
 * rows and sizes the background to one slot more than the number of rows.
 */
using DataModel;
using CyneRa.Extensions;
using CyneRa.Legacy.MiniGameKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Event = CyneRa.Legacy.MiniGameKit.Event;
using EventType = CyneRa.Legacy.MiniGameKit.EventType;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlayActionGroup : MonoBehaviour
    {
        /// <summary>
        /// Because this field is static, only the most recently opened group receives the next
        /// action picked in the add-action panel.
        /// </summary>
        public static PlayActionGroup SelectedPlayActionGroup;

        public PlayPanel playPanel;
        public EventType eventType;
        public float heightPerItem;
        public TextMeshProUGUI titleText;
        public VerticalLayoutGroup actionParent;
        public Image groupBackgroundImage;

        public void AddNewAction()
        {
            SelectedPlayActionGroup = this;
            playPanel.OpenAddActionPanel(eventType);
        }

        public void ActionAdded(CommandType commandType)
        {
            Instantiate(playPanel.actionPrefab, actionParent.transform).GetComponent<PlayActionDisplay>().SetCommand(commandType, PlayActionDisplay.DisplayState.Editable);

            // The height is one heightPerItem for each child plus one extra. With 2 rows and
            // heightPerItem 40, that is 120.
            float newHeight = (actionParent.transform.childCount * heightPerItem) + heightPerItem;
            groupBackgroundImage.rectTransform.sizeDelta = new Vector2(groupBackgroundImage.rectTransform.sizeDelta.x, newHeight);

            PlanetManager.Instance.AddCommandToSelectedItem(eventType, commandType);
        }

        /// <summary>
        /// Conditions are only shown as rows here. Unlike the command overload, nothing is written
        /// to the selected item's data.
        /// </summary>
        public void ActionAdded(ConditionType conditionType)
        {
            Instantiate(playPanel.actionPrefab, actionParent.transform).GetComponent<PlayActionDisplay>().SetCondition(conditionType, PlayActionDisplay.DisplayState.Editable);

            float newHeight = (actionParent.transform.childCount * heightPerItem) + heightPerItem;
            groupBackgroundImage.rectTransform.sizeDelta = new Vector2(groupBackgroundImage.rectTransform.sizeDelta.x, newHeight);
        }

        public void LoadCommands(ItemState state)
        {
            ClearActions();

            int count = 0;

            if (state.itemAtoms != null)
            {
                // The Script on the selected placed item decodes the atoms into events. Events are
                // matched to this group by name, not by reference.
                foreach (Event e in PlanetManager.Instance.selectedPlacedItem.Value.itemObject.GetComponent<Script>().GetEventTriggersFromAtoms(state.itemAtoms))
                {
                    if (e.e.name == eventType.name)
                    {
                        foreach (Command c in e.commands)
                        {
                            PlayActionDisplay pad = Instantiate(playPanel.actionPrefab, actionParent.transform).GetComponent<PlayActionDisplay>();
                            pad.SetCommand(c.commandType, PlayActionDisplay.DisplayState.Editable);
                            // Repeat over Length cycles through every scheme: with 4 schemes
                            // indices cycle 0, 1, 2, 3.
                            int index = (int)Mathf.Repeat(count, playPanel.actionColourSchemes.Length);
                            pad.SetColours(playPanel.actionColourSchemes[index]);
                            // count drives both the colour index above and the final height below,
                            // instead of the parent's childCount.
                            count++;
                        }
                    }
                }
            }

            float newHeight = (count * heightPerItem) + heightPerItem;
            groupBackgroundImage.rectTransform.sizeDelta = new Vector2(groupBackgroundImage.rectTransform.sizeDelta.x, newHeight);
        }

        public void LoadConditions(ItemState state)
        {
            // No condition rows are created here, so the group is emptied and shrunk to the height
            // of a single slot.
            ClearActions();

            int count = 0;

            float newHeight = (count * heightPerItem) + heightPerItem;
            groupBackgroundImage.rectTransform.sizeDelta = new Vector2(groupBackgroundImage.rectTransform.sizeDelta.x, newHeight);
        }

        private void ClearActions()
        {
            actionParent.transform.DestroyChildren();
        }
    }
}
