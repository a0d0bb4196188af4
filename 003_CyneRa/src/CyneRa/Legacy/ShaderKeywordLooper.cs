/*
 * Animates a float property on this object's material as a sine wave over time, with speed1
 * setting frequency and speed2 amplitude, and destroys that material instance when the object
 * goes.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ShaderKeywordLooper : MonoBehaviour
    {
        public string shaderKeyword = "xvwvwx";
        private Material _material;
        private float _currentValue;

        public float speed1;
        public float speed2;
        // Start is called before the first frame update
        void Start()
        {
            _material = GetComponent<Renderer>().material;
            _currentValue = (float)_material.GetFloat(shaderKeyword);

        }

        // Update is called once per frame
        void Update()
        {
            // With speed1 = 2 and speed2 = 0.5, the value swings between -0.5 and 0.5, repeating
            // every π seconds.
            _currentValue = Mathf.Sin(Time.time * speed1) * speed2;
            _material.SetFloat(shaderKeyword, _currentValue);
        }

        void OnDestroy()
        {
            if (_material != null)
            {
                Destroy(_material);
            }
        }
    }
}
