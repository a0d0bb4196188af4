/*
 * Feeds hero editor part results into the scroll list and, after each load, sets the five preset
 * colour buttons to suit the selected slot. When a slot is selected, a mesh entry with uniqueID
 * "clear" is put first in the results. Head and hair take the editor's hair colours, unless the
 * shown part's mesh has an owner id; then every preset turns grey and disabled. Other slots show
 * the part's own preset buttons, or grey disabled ones when no part is shown. FilterResults reruns
 * the editor's part filter only when the trimmed text changes.
 */
using System;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy {
    public class InfiniteScrollHero : InfiniteScroll {
        public override void AddSearchResults(List<ISearchable> searchResults, int startIndex, int focusIdx = -1)
	    {
			if(HeroEditor.Instance.selectedSlot !=  MeshType.NONE)
			{
				// Inserted into the caller's list, and the count below includes it: 8 parts give
				// an end of content of 9.
				DataModelMesh clearResult = new DataModelMesh() { uniqueID = "clear" };
				searchResults.Insert(0, clearResult);
			}

			SetEndOfContent(searchResults.Count);

		    // The focus index is always passed as -1.
		    base.AddSearchResults(searchResults, startIndex, -1);
	    }

	    public override void ShowComplete(bool browserItemsExist, int focusIdx, bool useNoResultsLabel = true)
	    {
		    base.ShowComplete(browserItemsExist, -1, true);

		    if(HeroEditor.Instance.selectedSlot == MeshType.head || HeroEditor.Instance.selectedSlot == MeshType.hair)
		    {
			    // Slot values sit 100 above displayedParts indices: a slot worth 103 reads
			    // displayedParts[3].
			    if(HeroEditor.Instance.displayedParts[(int)HeroEditor.Instance.selectedSlot-100] != null)
			    {
			        HeroPart hp = HeroEditor.Instance.displayedParts[(int)HeroEditor.Instance.selectedSlot-100].GetComponent<HeroPart>();
			        DataModelMesh dmm = MeshManager.Instance.GetMeshData(hp.meshUid);
				    // An owned mesh (ownerID other than -1) disables every preset and returns
				    // before any hair colour is selected.
				    if(dmm != null && dmm.ownerID != -1)
				    {
					    for (int i = 0; i < 5; i++)
					    {
						    HeroEditor.Instance.presetColourButtons[i].SetColours(new Color(0.914f,0.914f,0.914f), new Color(0.914f,0.914f,0.914f));
						    HeroEditor.Instance.presetColourButtons[i].SetEnabled(false);
					    }
					    return;
				    }
			    }

			    for (int i = 0; i < 5; i++)
			    {
				    HeroEditor.Instance.presetColourButtons[i].SetColours(HeroEditor.Instance.hairColours[i], HeroEditor.Instance.hairColours[i]);
				    HeroEditor.Instance.presetColourButtons[i].SetEnabled(true);
			    }
			    
			    HeroEditor.Instance.FindAndSelectColourPreset(HeroEditor.Instance.selectedHairColour);
		    }
		    else
		    {
			    int index = (int) HeroEditor.Instance.selectedSlot - 100;
			    if(HeroEditor.Instance.displayedParts[index] == null)
			    {
				    for (int i = 0; i < 5; i++)
				    {
					    HeroEditor.Instance.presetColourButtons[i].SetColours(new Color(0.914f,0.914f,0.914f), new Color(0.914f,0.914f,0.914f));
					    HeroEditor.Instance.presetColourButtons[i].SetEnabled(false);
				    }
			    }
			    else
			    {
				    HeroPart hp = HeroEditor.Instance.displayedParts[index].GetComponent<HeroPart>();
				    hp.ShowPartPresetButtons();

				    // A preset is selected only for a single-colour part, matched against the
				    // first crep target colour.
				    if(HeroEditor.Instance.SelectedPartHasOneColour()) {
					    HeroEditor.Instance.FindAndSelectColourPreset(hp.crep[0].targetColor);
				    }
			    }
		    }
			
	    }

	    public void FilterResults()
	    {
		    string cleanFilter = searchInput.value.Trim();
		    // Unchanged text skips the refilter.
		    if(cleanFilter != filter)
		    {
			    filter = cleanFilter;
			    HeroEditor.Instance.FilterCurrentParts();
		    }
	    }
    }
}
