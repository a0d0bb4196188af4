using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
//documentation
// http://wiki.unity3d.com/index.php?title=UVScroller
public class UVScroller : MonoBehaviour
{
	public float speed;  // speed of the texture scroll
	public Vector2 direction; //direction to scroll the texture in
	public bool   ignoreTimeScale = false;
	public Image image;
	UITexture _tex; // NGUI UITexture component ref
	Material _mat;  // material ref on object to scroll (could be _tex.material)
	bool _moving;   // currently scrolling?
	// stores the time independent value (when ignoreTimeScale == true)
	float _timeIndependantValue;
	
	// Get the game object material, and set the moving flag if the object is on screen
	void Awake ()
	{
		// NGUI
		_tex = GetComponent<UITexture>();
		// Where to find the texture: an NGUI UITexture is checked first, then a Renderer's
		// material, then a UI Image's material.
		if (_tex == null) {
			if (GetComponent<Renderer>() != null)
			{
				// material
				_mat = GetComponent<Renderer>().material;
			}
			else
			{
				// This local variable hides the image field; the field is used only if it was set
				// in the Inspector.
				Image image = GetComponent<Image>();
				if (image != null)
				{
					_mat = image.material;
					if (ignoreTimeScale)
					{
						_timeIndependantValue = _mat.GetTextureOffset("_MainTex").x;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Moves the texture over time independent of the animations
	/// </summary>
	void Update ()
	{
		// Scrolls only while the component is enabled.
		if (_moving)
		{
			// calculate the offset of the texture using Time.time * speed
			float offset;
			
			// NGUI
			if (_tex)
			{
				Rect nR = new Rect(_tex.uvRect.x + Time.deltaTime * speed * direction.x,
				                   _tex.uvRect.y + Time.deltaTime * speed * direction.y,
				                   _tex.uvRect.width, _tex.uvRect.height);
				// Wraps the offset to within [-1, 1], one tile width, so it does not grow without
				// bound.
				if (nR.x > 1) nR.x -= 1;
				else if (nR.x < -1) nR.x += 1;
				if (nR.y > 1) nR.y -= 1;
				else if (nR.y < -1) nR.y += 1;
				
				_tex.uvRect = nR;
				return;
			}
			else if(image != null)
            {
				// For a UI Image, materialForRendering is taken every frame, since a mask or
				// stencil can replace the material.
				_mat = image.materialForRendering;
            }
			
			// Unity
			if (_mat)
            {
                if (ignoreTimeScale) // custom independent offset calculation
                {
                    // Adds a fixed amount each frame, so the scroll speed follows the frame rate
                    // rather than Time.timeScale.
                    _timeIndependantValue += speed; // speed is deltaTime-dependant
                    if (_timeIndependantValue > 1) _timeIndependantValue -= 1;
                    else if (_timeIndependantValue < -1) _timeIndependantValue += 1;
                    offset = _timeIndependantValue;
                    _mat.SetTextureOffset("_MainTex", new Vector2(direction.x * offset, direction.y * offset));
                }
                else // simple offset calculation that gets automatically influenced by Time.timeScale
                {
                    // Scales with Time.time, so a timeScale of 0 stops it. Only one wrap is
                    // applied, so after 2 seconds at speed 1 the offset is 1 and stops growing
                    // past that.
                    offset = Time.time * speed;
                    if (offset > 1) offset -= 1;
                    else if (offset < -1) offset += 1;
                    _mat.SetTextureOffset("_MainTex", new Vector2(direction.x * offset, direction.y * offset));
                }
            }
		}
	}
	
	// Set the moving flag
	void OnEnable ()
	{
		_moving = true;
	}
	
	// Unset the moving flag
	void OnDisable ()
	{
		_moving = false;
	}
	
}
}
