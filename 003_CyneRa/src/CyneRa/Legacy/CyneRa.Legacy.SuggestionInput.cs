/*
 * Turns @-mentions typed into an NGUI input into tracked mentions. While the input is focused,
 * Update watches cursor moves and the arrow and enter keys, and OnValueChanged decides whether to
 * open, refresh, complete or close a panel of matching user names from SocialManager. Accepted
 * mentions are kept in _validAts by start index and text, and edits before them shift those
 * indices so they stay aligned with the text. On focus, marked-up mentions are stripped from the
 * text and recorded again; on submit they are wrapped in markers again and the new names go out
 * with the comment.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using CyneRa;


namespace CyneRa.Legacy
{
	public class SuggestionInput : MonoBehaviour
	{
		public GameObject suggestionPanel;
		public UIGrid suggestionGrid;
		public GameObject suggestionButtonPrefab;
		public int maxSuggestions;

		private UIInput _input;
		private SL_NGUIInput _slInput;

		/// <summary>
		/// Mentions accepted so far; their start indices refer to the current _input.value and must
		/// move with any edit made before them.
		/// </summary>
		private List<ValidAt> _validAts = new List<ValidAt> ();
		/// <summary>
		/// Button components for the current suggestion rows, added in grid order so that
		/// _selectedIdx indexes both.
		/// </summary>
		private List<AtUserButton> _atUserButtons = new List<AtUserButton> ();

		private string _previousString = string.Empty;
		/// <summary>
		/// Text length at the end of the last OnValueChanged; comparing it with the current length
		/// tells an insertion from a deletion.
		/// </summary>
		private int _previousLength;

		/// <summary>
		/// Caret position at the last CursorMoved, so Update reacts only when it changes.
		/// </summary>
		private int _lastCursorIdx;

		/// <summary>
		/// -1 means no suggestion row is highlighted.
		/// </summary>
		private int _selectedIdx = -1;

		private bool _suggesting;
		/// <summary>
		/// Set when a suggestion inserts its own trailing space, so the next OnValueChanged does
		/// not treat that space as the user finishing a word; that call clears it.
		/// </summary>
		private bool _ignoreSpace;

		// Use this for initialization
		void Awake ()
		{
			_input = GetComponent<UIInput> ();
			_slInput = GetComponent<SL_NGUIInput> ();

			// Focusing the input restores marked-up mentions, and losing focus closes the panel;
			// select-all on focus is turned off so the caret keeps its place.
			_input.hasSuggestions = true;

			_input.onSelect.Add (new EventDelegate (SelectedInput));
			_input.selectAllTextOnFocus = false;

			_input.onDeselect.Add (new EventDelegate (DeselectedInput));
		}

		void Start ()
		{


		}
		
		// Update is called once per frame
		void Update ()
		{
            if(!_input.isSelected)
            {
                return;
            }
			if (_input.isSelected) {
				// A caret move runs the same logic as an edit, so suggestions follow the caret
				// even when nothing was typed; an empty value is skipped.
				if (_input.cursorPosition != _lastCursorIdx) {
					if (_input.value != string.Empty) {
						CursorMoved ();
					}
				}

				// Arrow and enter keys steer the panel only while it is open.
				if (_suggesting) {
					if (Input.GetKeyDown (KeyCode.DownArrow)) {
						SelectDown ();
					} else if (Input.GetKeyDown (KeyCode.UpArrow)) {
						SelectUp ();
					} else if (Input.GetKeyDown (KeyCode.KeypadEnter) || Input.GetKeyDown (KeyCode.Return)) {
						SuggestSelected ();
					}
				}
			}
		}

		void CursorMoved ()
		{
			_lastCursorIdx = _input.cursorPosition;
			OnValueChanged ();
		}

		public void OnValueChanged ()
		{
            if (string.IsNullOrEmpty(_input.value))
            {
                _previousLength = 0;
                _previousString = string.Empty;
                CloseSuggestions ();
                return;
            }
			// Mentions after the caret move by exactly one per call, up on growth and down on
			// shrink, e.g. typing one character before a mention at 10 moves it to 11.
			for (int i = 0; i < _validAts.Count; i++) {
				if (_input.cursorPosition < _validAts [i].startIndex) {
					if (_previousLength < _input.value.Length) {
						_validAts [i].startIndex++;
					} else if (_previousLength > _input.value.Length) {
						_validAts [i].startIndex--;
					}
				}
			}

			string wordAtIndex = GetWordAtIndex (_input.value, _input.cursorPosition);
			char charBackOfCursor = _input.value.Length > 0 ? _input.value [_input.cursorPosition == 0 ? 0 : _input.cursorPosition - 1] : ' ';
			bool firstChar = false;

			// When a deletion leaves the caret inside a mention, the characters it still has are
			// cut from its start, the caret returns there and the mention is dropped; e.g.
			// deleting one character of '@bob' at index 4 leaves three, and Remove(4, 3) takes
			// them out.
			if (_input.value.Length < _previousLength) {
				int deletedStartIdx = 0;
				int deletedLength = 0;
				foreach (ValidAt atPos in _validAts) {
					if (_input.cursorPosition >= atPos.startIndex && _input.cursorPosition < atPos.endIndex) {
						string newString = _input.value.Remove (atPos.startIndex, atPos.text.Length - 1);
						_input.value = newString;
						firstChar = true;
						deletedStartIdx = atPos.startIndex;
						deletedLength = atPos.text.Length - 1;
						_input.isSelected = true;
						SetCursorPosition (atPos.startIndex);
						_validAts.Remove (atPos);
						break;
					}
				}
				// Later mentions move back by the length just removed.
				if (firstChar) {
					for (int i = 0; i < _validAts.Count; i++) {
						ValidAt atPos = _validAts [i];
						if (atPos.startIndex > deletedStartIdx) {
							atPos.startIndex -= deletedLength;
						}
					}
					CloseSuggestions ();
				}
			}

			if (!firstChar) {
				// An @-word under the caret opens the panel; an open panel is otherwise completed,
				// closed or refreshed.
				if (!_suggesting && wordAtIndex.StartsWith ("@")) {
					OpenSuggestions (wordAtIndex);
				} else if (_suggesting) {
					// A typed space completes the word when it matches the first suggestion,
					// ignoring case; any other space closes the panel.
					if (charBackOfCursor == ' ' && !_ignoreSpace) {
						string wordBackOfCursor = GetWordAtIndex (_input.value, _input.cursorPosition - 1);
						if (suggestionGrid.transform.childCount > 0 && wordBackOfCursor.ToLower () == _atUserButtons [0].label.text.ToLower ()) {
							SuggestionPressed (_atUserButtons [0].label.text, true);
						} else {
							CloseSuggestions ();
						}
					} else if (!wordAtIndex.StartsWith ("@")) {
						CloseSuggestions ();
					} else {
						UpdateSuggestionList (wordAtIndex);
					}
				}
			}

			// Stored last, so the next call compares against this edit's result.
			_previousLength = _input.value.Length;
			_previousString = _input.value;

			if (_ignoreSpace) {
				_ignoreSpace = false;
			}
		}

		void SelectedInput ()
		{
			if (!_input.isSelected)
            {
                return;
            }
			// Each pass finds the first marker pair, records the text between them as a mention at
			// the opening marker's index and removes both markers. The closing marker goes first,
			// so the opening marker's index stays valid.
			bool bDone = false;
			while (!bDone) {
				int startIdx = _input.value.IndexOf ("[c][9E58A2]");
				if (startIdx != -1) {
					int textStartIdx = startIdx + "[c][9E58A2]".Length;
					int endIdx = _input.value.IndexOf ("[-][/c]");
					int length = endIdx - textStartIdx;
					string textForStartIdx = _input.value.Substring (textStartIdx, length);
					string newInput = _input.value.Remove (endIdx, "[-][/c]".Length);
					newInput = newInput.Remove (startIdx, "[c][9E58A2]".Length);
					_input.value = newInput;
					_validAts.Add (new ValidAt (startIdx, textForStartIdx, true));
				} else {
					bDone = true;
				}
			}
		}

		void DeselectedInput ()
		{
			CloseSuggestions ();
		}

		bool ContainsValidAt (string input)
		{
			for (int i = 0; i < _validAts.Count; i++) {
				if (_validAts [i].text == input) {
					return true;
				}
			}
			return false;
		}

		void RemoveValidAt (int startIndex)
		{
			for (int i = 0; i < _validAts.Count; i++) {
				if (_validAts [i].startIndex == startIndex) {
					_validAts.RemoveAt (i);
					return;
				}
			}
		}

		ValidAt GetValidAtAtIndex (int idx)
		{
			for (int i = 0; i < _validAts.Count; i++) {
				if (_validAts [i].startIndex == idx) {
					return _validAts [i];
				}
			}
			return null;
		}

		/// <summary>
		/// Scans '@' signs from last to first, wrapping each mention in markers; working backwards
		/// means each insertion lands after every index still to be used.
		/// </summary>
		public void OnSubmit ()
		{
			List<string> validAtNames = new List<string> ();

			bool bDone = false;
			string scanString = _input.value;
			string newInput = _input.value;
			int count = 0;
			while (!bDone) {
				int atIdx = scanString.LastIndexOf ('@');
				if (atIdx != -1) {
					// A recorded mention gives its exact text, and only those without the old flag
					// are reported as names.
					ValidAt validAt = GetValidAtAtIndex (atIdx);
					if (validAt != null) {
						newInput = newInput.Insert (validAt.startIndex + validAt.text.Length, "[-][/c]");
						newInput = newInput.Insert (validAt.startIndex, "[c][9E58A2]");
						if (!validAt.old) {
							validAtNames.Add (validAt.text.TrimStart ('@'));
						}
					} else {
						// An unrecorded @word is wrapped from its '@' to the end of the word and
						// its name reported.
						string wordAtIndex = GetWordAtIndex (scanString, atIdx);
						wordAtIndex = wordAtIndex.Substring (wordAtIndex.LastIndexOf ('@'));
						newInput = newInput.Insert (atIdx + wordAtIndex.Length, "[-][/c]");
						newInput = newInput.Insert (atIdx, "[c][9E58A2]");
						validAtNames.Add (wordAtIndex.TrimStart ('@'));
					}
					// Cutting scanString at this '@' makes the next LastIndexOf find the one
					// before it.
					scanString = scanString.Substring (0, atIdx);
				} else {
					bDone = true;
				}
				// After 26 passes the loop stops and logs its state.
				count++;
				if (count > 25) {
					Debug.LogError ("force exiting OnSubmit while loop\natIdx = " + atIdx + "\nscanString = " + scanString + "\nnewInput = " + newInput);
					bDone = true;
				}
			}

			_input.value = newInput;
			// Encoding is turned on so the label renders the markers instead of showing them as
			// text.
			_input.label.supportEncoding = true;
			_slInput.OnTextChanged ();
			CloseSuggestions ();

			// null rather than an empty list is passed when no names were found.
			if (validAtNames.Count == 0) {
				SelectedGalleryItem.Instance.SubmitComment (null);
			} else {
				SelectedGalleryItem.Instance.SubmitComment (validAtNames);
			}
			// Focus is dropped and the recorded mentions cleared; the next focus reads them back
			// from the markers.
			_input.isSelected = false;
			_validAts.Clear ();
		}

		void SelectDown ()
		{
			// Stops on the last row; from -1 the first press highlights row 0.
			if (_selectedIdx == suggestionGrid.transform.childCount - 1) {
				return;
			}
			if (_selectedIdx > -1) {
				_atUserButtons [_selectedIdx].selected.SetActive (false);
			}
			_selectedIdx++;
			_atUserButtons [_selectedIdx].selected.SetActive (true);
		}

		void SelectUp ()
		{
			// Stays on row 0; from no highlight, up jumps to the last row.
			if (_selectedIdx == 0 || suggestionGrid.transform.childCount == 0) {
				return;
			}
			if (_selectedIdx > -1) {
				_atUserButtons [_selectedIdx].selected.SetActive (false);
			}
			if (_selectedIdx == -1) {
				_selectedIdx = suggestionGrid.transform.childCount - 1;
			} else {
				_selectedIdx--;
			}
			_atUserButtons [_selectedIdx].selected.SetActive (true);
		}

		string GetWordAtIndex (string input, int cursorPosition)
		{
			foreach (ValidAt validAtPos in _validAts) {
				// Uses the cursorPosition argument to find a mention.
				if (cursorPosition > validAtPos.startIndex && cursorPosition < validAtPos.endIndex) {
					return validAtPos.text;
				}
			}
			int spaceIdx = input.Length == 0 ? -1 : input.IndexOf (' ', cursorPosition);
			string idxToCursorPosition = string.Empty;

			if (spaceIdx != -1) {
				idxToCursorPosition = input.Substring (0, spaceIdx);
			} else {
				idxToCursorPosition = input;
			}
			if (idxToCursorPosition.LastIndexOf (' ') != -1) {
				idxToCursorPosition = idxToCursorPosition.Substring (1 + idxToCursorPosition.LastIndexOf (' '));
			}
			return idxToCursorPosition;
		}

		/// <summary>
		/// Uses the same cut as GetWordAtIndex but returns where the word starts, ignoring recorded
		/// mentions; 3 for that example.
		/// </summary>
		int GetWordStartIndexAtIndex (string input, int cursorPosition)
		{
			int spaceIdx = input.IndexOf (' ', cursorPosition);
			string idxToCursorPosition = string.Empty;

			if (spaceIdx != -1) {
				idxToCursorPosition = input.Substring (0, spaceIdx);
			} else {
				idxToCursorPosition = input;
			}
			if (idxToCursorPosition.LastIndexOf (' ') != -1) {
				return idxToCursorPosition.LastIndexOf (' ') + 1;
			}
			return 0;
		}

		void OpenSuggestions (string word)
		{
			suggestionPanel.SetActive (true);
			UpdateSuggestionList (word);
			_suggesting = true;
		}

		void CloseSuggestions ()
		{
			ClearList ();
			_selectedIdx = -1;
			suggestionPanel.SetActive (false);
			_suggesting = false;
		}

		/// <summary>
		/// Rebuilds the rows from up to maxSuggestions names matching the text after '@'; each
		/// button's click calls SuggestionPressed with its name.
		/// </summary>
		void UpdateSuggestionList (string word)
		{
			ClearList ();
			word = word.TrimStart ('@');
			List <string> matchingNames = SocialManager.Instance.userList.GetMatchingNames (word, maxSuggestions);
			foreach (string name in matchingNames) {
				GameObject gO = NGUITools.AddChild (suggestionGrid.gameObject, suggestionButtonPrefab);
				gO.transform.localPosition = Vector2.zero;
				AtUserButton sC = gO.GetComponent<AtUserButton> ();
				sC.SetUser (name, -1, "");

				EventDelegate ed = new EventDelegate (this, "SuggestionPressed");
				ed.parameters [0] = new EventDelegate.Parameter (name);
				gO.GetComponent<UIButton> ().onClick.Add (ed);
				_atUserButtons.Add (sC);
			}
			// Layout waits a frame, by which time the rows destroyed by ClearList are gone, since
			// Destroy takes effect at the end of the frame.
			StartCoroutine (RepositionGrid ());
		}

		IEnumerator RepositionGrid ()
		{
			yield return null;
			suggestionGrid.Reposition ();
			// Keeps an earlier highlight within the new row count, dropping it when there are no
			// rows.
			if (_selectedIdx != -1) {
				if (_selectedIdx > suggestionGrid.transform.childCount - 1) {
					_selectedIdx = suggestionGrid.transform.childCount - 1;
				} else if (suggestionGrid.transform.childCount == 0) {
					_selectedIdx = -1;
				}
				if (_selectedIdx != -1) {
					_atUserButtons [_selectedIdx].selected.SetActive (true);
				}
			}
		}
			
		void ClearList ()
		{
			for (int i = suggestionGrid.transform.childCount - 1; i >= 0; i--) {
				Destroy (suggestionGrid.GetChild (i).gameObject);
			}
			_atUserButtons.Clear ();
		}

		public void SuggestSelected ()
		{
			if (_selectedIdx > -1) {
				_input.justSuggested = true;
				string suggestion = _atUserButtons [_selectedIdx].label.text.TrimStart ('@');
				SuggestionPressed (suggestion);
			}
		}

		/// <summary>
		/// Replaces the word under the caret with the name, adding '@' only if missing. When a
		/// typed space triggered it, the word is looked up one before the caret and no space is
		/// added, since the user's space already follows.
		/// </summary>
		public void SuggestionPressed (string suggestion, bool pressedSpace = false)
		{
			string word = GetWordAtIndex (_input.value, pressedSpace ? _input.cursorPosition - 1 : _input.cursorPosition);
			int wordStartIdx = GetWordStartIndexAtIndex (_input.value, pressedSpace ? _input.cursorPosition - 1 : _input.cursorPosition);

			// A mention already recorded at that start with the same text is left alone.
			if (ValidAtExists (wordStartIdx, (suggestion.StartsWith ("@") ? "" : "@") + suggestion)) {
				return;
			}
			string newString = _input.value.Remove (wordStartIdx, word.Length);
			newString = newString.Insert (wordStartIdx, (suggestion.StartsWith ("@") ? "" : "@") + suggestion + (pressedSpace ? "" : " "));
			// Later mentions move by the change in length, e.g. '@al' replaced by '@alice ' gives
			// 4.
			int shift = newString.Length - _input.value.Length;

			if (!pressedSpace) {
				_ignoreSpace = true;
			}
			_input.value = newString;
			for (int i = 0; i < _validAts.Count; i++) {
				if (_validAts [i].startIndex > wordStartIdx) {
					_validAts [i].startIndex += shift;
				}
			}
			_validAts.Add (new ValidAt (wordStartIdx, (suggestion.StartsWith ("@") ? "" : "@") + suggestion, false));
			_input.isSelected = true;
			// The caret goes to the end of the text.
			SetCursorPosition (_input.value.Length);
			CloseSuggestions ();
		}

		void SetCursorPosition (int idx)
		{
			// Collapses the selection so the caret sits at idx with nothing selected.
			_input.cursorPosition = idx;
			_input.selectionStart = idx;
			_input.selectionEnd = idx;
		}

		bool ValidAtExists (int startIdx, string word)
		{
			foreach (ValidAt atPos in _validAts) {
				if (atPos.startIndex == startIdx) {
					if (atPos.text == word) {
						return true;
					}
				}
			}
			return false;
		}
	}
}
