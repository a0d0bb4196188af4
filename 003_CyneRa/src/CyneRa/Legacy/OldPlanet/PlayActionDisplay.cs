/*
 * Shows a single command or condition as a row in the play panel. SetCommand and SetCondition
 * store the type, set the title and apply a DisplayState. Visual rows hide the dropdowns and keep
 * the button clickable. In Editable rows the button is disabled, and the right dropdown appears
 * only for the play-animation command. A click forwards the stored type to the group in
 * PlayActionGroup.SelectedPlayActionGroup, which AddNewAction must have set beforehand. A dropdown
 * change writes the chosen text into the selected placed item's atoms and reloads that item's
 * Script from its states.
 */
using CyneRa.Legacy.MiniGameKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlayActionDisplay : MonoBehaviour
    {
        public enum DisplayState
        {
            Visual,
            Editable
        }

        public TextMeshProUGUI titleText;
        public Image backgroundImage;
        public Image linesImage;
        public Button actionButton;
        public TMP_Dropdown dropdownL;
        public TMP_Dropdown dropdownR;

        public DisplayState displayState;
        public CommandType commandType;
        public ConditionType conditionType;

        public void SetCommand(CommandType commandType, DisplayState ds)
        {
            this.commandType = commandType;

            titleText.text = commandType.name;

            // This compares against the shared Script.CommandPlayAnimation instance by reference.
            // Only that command gets its right dropdown refilled with
            // PlanetMaker.characterAnimations.
            if (commandType == Script.CommandPlayAnimation)
            {
                dropdownR.ClearOptions();
                dropdownR.AddOptions(PlanetMaker.characterAnimations.ToList());
            }

            SetDisplayState(ds);
        }

        public void SetCondition(ConditionType conditionType, DisplayState ds)
        {
            this.conditionType = conditionType;

            titleText.text = conditionType.name;

            SetDisplayState(ds);
        }

        public void SetColours(PlayPanel.ActionColourScheme colourScheme)
        {
            backgroundImage.color = colourScheme.bgColour;
            linesImage.color = colourScheme.linesColour;
            titleText.color = colourScheme.textColour;
        }

        public void SetDisplayState(DisplayState displayState)
        {
            switch (displayState)
            {
                case DisplayState.Visual:
                    dropdownL.gameObject.SetActive(false);
                    dropdownR.gameObject.SetActive(false);
                    titleText.alignment = TextAlignmentOptions.Center;
                    actionButton.enabled = true;
                    break;
                default:
                    // The right dropdown is shown only for the play-animation command when it has
                    // at least one parameter. The left dropdown is not touched in this branch and
                    // keeps its previous active state.
                    dropdownR.gameObject.SetActive(commandType.parameters.Count > 0 && commandType == Script.CommandPlayAnimation);

                    // Both dropdowns visible gives a centered title, only the right one gives a
                    // left-aligned title, and any other case gives a right-aligned title.
                    if (dropdownR.gameObject.activeSelf && dropdownL.gameObject.activeSelf) titleText.alignment = TextAlignmentOptions.Center;
                    else if (dropdownR.gameObject.activeSelf) 
                        titleText.alignment = TextAlignmentOptions.Left;
                    else titleText.alignment = TextAlignmentOptions.Right;

                    // Editable rows are already part of a group, so the button is disabled to stop
                    // a click from adding them again.
                    actionButton.enabled = false;
                    break;
            }
        }

        public void ActionClicked()
        {
            // A command takes precedence: if both fields are set, only the command is forwarded.
            if (commandType != null) PlayActionGroup.SelectedPlayActionGroup.ActionAdded(commandType);
            else if (conditionType != null) PlayActionGroup.SelectedPlayActionGroup.ActionAdded(conditionType);

            PlanetManager.Instance.playPanel.BackFromAddActionPanel();
        }

        public void ChangedDropdownOption(TMP_Dropdown dropdown)
        {
            // The selected item state is found by its position in the item's state list, and that
            // index is used to reach its atoms.
            int index = PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemStates.IndexOf(PlanetManager.Instance.playPanel.selectedItemState);

            for (int i = 0; i < PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemStates[index].itemAtoms.Count; i++)
            {
                DataModel.DataModelGameKitAtom atom = PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemStates[index].itemAtoms[i];
                // Atoms form a flat list in which a string atom equal to the command name is
                // followed by its parameter atom. Only the first match is overwritten, because the
                // loop breaks there.
                if (atom.type == DataModel.DataModelGameKitDataType.String && atom.str == commandType.name)
                {
                    PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemStates[index].itemAtoms[i + 1].str =
                        dropdown.options[dropdown.value].text;
                    break;
                }
            }

            // All states are deserialised again into the item's Script, so the placed object picks
            // up the edited parameter.
            PlanetManager.Instance.selectedPlacedItem.Value.itemObject.GetComponent<Script>().DeserialiseStates(PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemStates);
        }
    }
}
