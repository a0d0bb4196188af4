/*
 * Runs once at scene start to show the character. It marks EmmieCharacter.Instance as on-screen
 * and active, and creates characterPrefabBasic as its child at zero local offset if no model is
 * attached. It then flies the character in, enables the main camera's UITweener and destroys
 * itself. Instance must already be set, and the main camera must carry a UITweener.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EmmieLoader : MonoBehaviour
    {
        public GameObject characterPrefabBasic;

        void Start()
        {
            EmmieCharacter.Instance.willBeOnScreen = true;
            EmmieCharacter.Instance.gameObject.SetActive(true);
            if (EmmieCharacter.Instance.characterObject == null)
            {
                EmmieCharacter.Instance.characterObject = Instantiate(characterPrefabBasic) as GameObject;
                EmmieCharacter.Instance.characterObject.transform.parent = EmmieCharacter.Instance.transform;
                EmmieCharacter.Instance.characterObject.transform.localPosition = Vector3.zero;
                EmmieCharacter.Instance.characterObject.transform.localRotation = Quaternion.identity;
                EmmieCharacter.Instance.characterObject.transform.localScale = Vector3.one;
            }
            EmmieCharacter.FlyIn();

            Camera.main.gameObject.GetComponent<UITweener>().enabled = true;
            Destroy(gameObject);
        }
    }
}
