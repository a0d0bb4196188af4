/*
 * On start, checks the object's local position, rotation and scale against zero, identity and one.
 * For each that differs, it logs an error with the value to six decimals and resets it.
 */
using UnityEngine;

public class transform_check : MonoBehaviour
{
    private string standardErrorMessage = "Something attached to this object causes subtle and difficult-to-diagnose problems if this transform is nonzero. I've set it to zero now, but please change in editor ASAP";

    void Start()
    {
        // Unity's Vector3 comparison is approximate, so differences below about 1e-5 pass as
        // equal.
        if(gameObject.transform.localPosition != Vector3.zero)
        {
            Debug.LogError("Transform of gameobject " + this.name + " position was nonzero, but " + transform.localPosition.ToString("F6") +"\n. " + standardErrorMessage);
            gameObject.transform.localPosition = Vector3.zero;
        }
        // Quaternion comparison is also approximate, based on the dot product with identity.
        if(gameObject.transform.localRotation != Quaternion.identity)
        {
            Debug.LogError("Transform of gameobject " + this.name + " rotation was nonzero, but " + transform.localRotation.ToString("F6") + "\n. " + standardErrorMessage);
            gameObject.transform.localRotation = Quaternion.identity;
        }
        if(gameObject.transform.localScale != Vector3.one)
        {
            Debug.LogError("Transform of gameobject " + name + " scale was nonzero, but " + transform.localScale.ToString("F6") + "\n. " + standardErrorMessage);
            gameObject.transform.localScale = Vector3.one;
        }
    }
}
