/*
 * Makes one material of the renderer flicker by switching its emission keyword off for 0.1 to 0.35
 * s, at random intervals of 0.8 to 3.2 s counted down in Update.
 */
using UnityEngine;
using System.Collections;

namespace CyneRa.Legacy
{
    public class Flicker : MonoBehaviour
    {
        public int materialIdx;
        private float _timer;
        private Material _mat;

        void Awake()
        {
            // materials returns this renderer's own material instances, so the flicker doesn't
            // reach other objects; materialIdx must be a valid index.
            _mat = GetComponent<Renderer>().materials[materialIdx];
            _mat.EnableKeyword("_EMISSION");
        }

        void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer < 0)
            {
                StartCoroutine("FlickerCoroutine");
                _timer = Random.Range(0.8f, 3.2f);
            }
        }

        IEnumerator FlickerCoroutine()
        {
            _mat.DisableKeyword("_EMISSION");
            yield return new WaitForSeconds(Random.Range(0.1f, 0.35f));
            _mat.EnableKeyword("_EMISSION");
        }
    }
}
