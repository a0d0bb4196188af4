/*
 * A timed shape-matching game. On start it spawns a "ghost" design with a random position,
 * rotation and scale in ghost material, and each frame it compares the player's first selected
 * shape against it. A match counts, deletes both shapes and spawns the next ghost. The countdown
 * only starts after the first match, and when it reaches zero EndGame stops the checks. Entry is
 * through the cabinet's start button, which opens the editor in create mode; DesignCreated then
 * calls StartPlaying.
 */
using DataModel;
using CyneRa.Extensions;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class GameMatch : MakerGame
	{
		public GameObject cabinetPanel;
		public GameObject shaperPanelShield;
		public Material ghostMat;
		public GameObject inGameUiPanel;
		public UILabel timeLabel;
		public UILabel matchLabel;
		public UILabel scoreLabel;
		public GameObject waitingForMatchPanel;

		public string[] matchUids;
		/// <summary>
		/// Length of the countdown in seconds, and the upper bound for the clamped timer.
		/// </summary>
		public float startTime = 30;
		/// <summary>
		/// One tolerance for all three checks: world units for position, degrees per axis for
		/// rotation, and units of scale.
		/// </summary>
		public float matchThreshold = 2;
		public Vector3 spawnTopLeft;
		public Vector3 spawnBottomRight;
		public float minScale;
		public float maxScale;

		ViewShape _ghost;

		float _lastMatch;
		bool _waitingForMatch;
		bool _playing;
		float _timer;
		int _matches;
		int _score;

		public override bool StartPlaying()
		{
			ResetGame();

			SpawnGhost();

			waitingForMatchPanel.SetActive(true);
			_waitingForMatch = true;
			return true;
		}

		public override void EndPlaying(GameState state)
		{

		}

		public override void EnterGame()
		{
			cabinetPanel.SetActive(true);
		}

		public override void LeftEditor(DesignManager.DesignLoadReason designLoadReson)
		{

		}

		public override void DesignCreated(EnuDesignType designType)
		{
			StartPlaying();
		}

		public override void StartEditor()
		{

		}

		// Missing override: this game places no items (-1, as NewGameTemplate).
		public override int GetPlacingItemType()
		{
			return -1;
		}

		void Update()
		{
			// While waiting for the first match, the clock is frozen but matching still runs.
			if(_playing || _waitingForMatch){
				if(!_waitingForMatch){
					// Clamping to 0 lets the exact equality check below fire: 0.01 left with a
					// 0.016 frame gives 0, not -0.006.
					_timer = Mathf.Clamp(_timer - Time.deltaTime, 0, startTime);
					timeLabel.text = _timer.ToString("0.##");

					if(_timer == 0){
						EndGame();
					}
				}

				MatchTransforms();
			}
		}

		public void CabinetStartButtonPressed()
		{
			DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.playGame;
			cabinetPanel.SetActive(false);
			shaperPanelShield.SetActive(true);
			DesignManager.Instance.StartGoToEditor("Create", gameObject, false, EnuDesignType.Shaper);
		}

		void ResetGame(){
			_lastMatch = Time.time;
			_timer = startTime;
			_matches = 0;
			_score = 0;
		}

		void EndGame(){
			_playing = false;
			Debug.LogFormat("MATCH: you matched {0} shapes and got {1} points", _matches, _score);
		}

		public void Match()
		{
			_matches ++;
			Debug.LogFormat("MATCH: matched ghost in {0} seconds... currently matched {1} ghosts", Time.time - _lastMatch, _matches);
			matchLabel.text = _matches.ToString();

			_lastMatch = Time.time;
			Destroy(_ghost.gameObject);

			ShapeManager.Instance.DeleteShape(true);
			SpawnGhost();

			// The first match moves from waiting to playing, which starts the countdown and shows
			// the in-game UI.
			if(_waitingForMatch){
				waitingForMatchPanel.SetActive(false);
				_waitingForMatch = false;
				_playing = true;
				inGameUiPanel.SetActive(true);
			}
		}

		void SpawnGhost()
		{
			// The integer Random.Range excludes its upper bound, so any index of matchUids can be
			// picked; the array must not be empty.
			string design = matchUids[Random.Range(0, matchUids.Length)];
			var position = new Vector3(Random.Range(spawnTopLeft.x, spawnBottomRight.x), Random.Range(spawnTopLeft.y, spawnBottomRight.y), Random.Range(spawnTopLeft.z, spawnBottomRight.z));
			var scale = Random.Range(minScale, maxScale);
			_ghost = ShapeManager.Instance.AddAndSelectShape(position, design, true, false, false, true, scale);
			// The rotation is random on all axes, so the player has to match all three Euler
			// angles.
			_ghost.transform.rotation = Random.rotation;
			_ghost.GetComponent<Renderer>().sharedMaterials = new [] { ghostMat };
		}

		void MatchTransforms()
		{
			// Only the first selected shape is compared with the ghost.
			if(_ghost == null || ShapeManager.Instance.selectedShapes.Count == 0) return;

			var shape = ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>();
			if(VectorsWithinThreshold(shape.transform.position, _ghost.transform.position, matchThreshold) &&
				AnglesWithinThreshold(shape.transform.eulerAngles, _ghost.transform.eulerAngles, matchThreshold) &&
				VectorsWithinThreshold(shape.currentScale, _ghost.currentScale, matchThreshold))
			{
				Match();
			}
		}

		bool VectorsWithinThreshold(Vector3 a, Vector3 b, float threshold)
		{
			return Mathf.Abs(a.x - b.x) < threshold && Mathf.Abs(a.y - b.y) < threshold && Mathf.Abs(a.z - b.z) < threshold;
		}

		bool AnglesWithinThreshold(Vector3 a, Vector3 b, float threshold)
		{
			// DeltaAngle handles wraparound: 359 and 1 degrees differ by 2, not 358. Because Euler
			// angles are compared axis by axis, equal rotations with different Euler forms may not
			// count as a match.
			return Mathf.Abs(Mathf.DeltaAngle(a.x, b.x)) < threshold && Mathf.Abs(Mathf.DeltaAngle(a.y, b.y)) < threshold && Mathf.Abs(Mathf.DeltaAngle(a.z, b.z)) < threshold;
		}
	}
}
