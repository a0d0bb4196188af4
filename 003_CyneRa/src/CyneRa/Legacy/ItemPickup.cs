/*
 * Animates maze pickups and applies their effect when collected. Pickups other than portals spin
 * and bob with random timings. Pickup changes the jump count of the active maze's avatar or sends
 * the hero through a portal; it expects the active game to be a MazeMaker.
 */
using DarkTonic.MasterAudio;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ItemPickup : MonoBehaviour
	{
		public ItemType itemType;

		void Start()
		{
			if(itemType != ItemType.Portal){
				// Random durations keep pickups out of sync: one turn takes 8.5 to 10 seconds and
				// each bob 1 to 2 seconds.
				iTween.RotateBy(gameObject, iTween.Hash("z", -1, "time", Random.Range(8.5f,10), "easetype", "linear", "looptype", "loop"));
				iTween.MoveBy(gameObject, iTween.Hash("z", 0.1f, "time", Random.Range(1f,2f), "easetype", "easeInOutCubic", "looptype", "pingPong"));
			}
		}

		public void Pickup()
		{
			var maze = GameMaker.Instance.ActiveGame as MazeMaker;
			switch(itemType){
				case ItemType.JumpRefill:
					MasterAudio.PlaySoundAndForget("ItemPickup", 1f, null, 0, "ItemPickupLow");

					// A jump count of -1 means infinite jumps, so a refill adds nothing in that
					// case.
					if(maze.avatar.GetComponent<MazeAvatar>().jumps != -1){
						maze.avatar.GetComponent<MazeAvatar>().jumps ++;
						maze.UpdateJumps();
					}

					gameObject.SetActive(false);
				break;
				case ItemType.InfiniteJump:
					MasterAudio.PlaySoundAndForget("ItemPickup", 1f, null, 0, "ItemPickupHigh");

					maze.avatar.GetComponent<MazeAvatar>().jumps = -1;
					maze.UpdateJumps();

					gameObject.SetActive(false);
				break;
				case ItemType.Portal:
					// The portal object's name must be its integer index. A portal stays active so
					// it can be used again.
					var i = int.Parse(transform.name);
					maze.PortalHeroFromIdx(i, maze.mazeAvatar.transform, maze.mazeAvatar.AvatarVelocity.normalized);
					ReferenceManagerSplash.Instance.shapesCameraAnim.Play("bend");
				break;
			}
		}
	}
}
