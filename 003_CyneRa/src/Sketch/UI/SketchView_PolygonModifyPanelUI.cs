/*
 * Holds the input fields, dropdown and button references for a polygon's editable properties.
 * SetValues fills the name, position, scale and rotation fields from the values passed in.
 */
using DataModel;
using Sketch.Components;
using Sketch.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchView_PolygonModifyPanelUI : MonoBehaviour
    {

        [Header("UI Components - Editable Fields")] 
        [SerializeField] private TMP_InputField _polygonName;
        [SerializeField] private TMP_InputField _positionX;
        [SerializeField] private TMP_InputField _positionY;
        [SerializeField] private TMP_InputField _positionZ;

        [SerializeField] private TMP_InputField _scaleX;
        [SerializeField] private TMP_InputField _scaleY;
        [SerializeField] private TMP_InputField _scaleZ;

        [SerializeField] private TMP_InputField _rotateX;
        [SerializeField] private TMP_InputField _rotateY;
        [SerializeField] private TMP_InputField _rotateZ;
        
        [SerializeField] private TMP_InputField _radius;

        [SerializeField] private Dropdown _sideCount;
        
        [SerializeField] private Button _convertToSpline;
        
        //Reference Data
        
        private PolygonShape _polygonShape;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Writes each component with default float formatting; rotation is shown as Euler angles
        /// taken from the quaternion, and the sides argument is not written to any field.
        /// </summary>
        public void SetValues(string name, Vector3 position, Quaternion rotation, Vector3 scale, int sides)
        {
            _polygonName.text = name;
            _positionX.text = position.x.ToString();
            _positionY.text = position.y.ToString();  
            _positionZ.text = position.z.ToString();
            
            _scaleX.text = scale.x.ToString();
            _scaleY.text = scale.y.ToString();
            _scaleZ.text = scale.z.ToString();            
            
            _rotateX.text = rotation.eulerAngles.x.ToString();
            _rotateY.text = rotation.eulerAngles.y.ToString();
            _rotateZ.text = rotation.eulerAngles.z.ToString();            
        }
    }
}
