using UnityEngine;
using DataModel;

namespace CyneRa.Legacy
{
public class UtilityScript : MonoBehaviour {

	// Use this for initialization
        void Start () 
        {
            // Start runs once the scene is set up. GameObject.Find throws a NullReferenceException
            // here if either button is missing or inactive.
            GameObject.Find("Undo").GetComponent<UIButton>().isEnabled = false;
            GameObject.Find("Redo").GetComponent<UIButton>().isEnabled = false;
	}
	
	// Update is called once per frame
        void Update () 
        {
     		
	}


}
}
