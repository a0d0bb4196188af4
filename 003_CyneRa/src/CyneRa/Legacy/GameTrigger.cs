/*
 * A trigger volume that reacts only to objects carrying a MazeAvatar. A finish line reports to
 * GameMaker and switches itself off at once. A timer starts counting on entry, then reports and
 * switches off once `value` seconds have passed.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class GameTrigger : MonoBehaviour
	{
		public TriggerType triggerType;
		/// <summary>
		/// For Timer triggers, the number of seconds to count after entry; other types ignore it.
		/// </summary>
		public float value;

		float _timer;
		bool _counting;

		/// <summary>
		/// Disabling clears the count, so a re-enabled timer starts from zero.
		/// </summary>
		void OnDisable()
		{
			_counting = false;
			_timer = 0;
		}

		void OnTriggerEnter(Collider other)
		{
			handleTriggerEnter(other.gameObject);
		}

		/// <summary>
		/// Lets code run the same entry handling without a physics collision.
		/// </summary>
		public void ForceTriggerEnter(GameObject other)
		{
			handleTriggerEnter(other);
		}

		void handleTriggerEnter(GameObject other)
		{
			if(other.GetComponent<MazeAvatar>() != null){
				if(triggerType == TriggerType.FinishLine){
					GameMaker.Instance.TriggerHit(triggerType);
					gameObject.SetActive(false);
				} else if(triggerType == TriggerType.Timer){
					_counting = true;
				}
			}
		}

		void Update()
		{
			if(_counting){
				_timer += Time.deltaTime;
				// The report fires on the first frame the time exceeds `value`, after which the
				// trigger disables itself.
				if(_timer > value){
					GameMaker.Instance.TriggerHit(triggerType);
					gameObject.SetActive(false);
				}
			}
		}
	}
}
