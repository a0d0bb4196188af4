using UnityEngine;

/// <summary>
/// Spins its object about its forward axis (a loading indicator); speed is in degrees per second.
/// </summary>
public class RotateScript : MonoBehaviour
{
    public float speed = 100f;

    void Update()
    {
        transform.Rotate(0f, 0f, -speed * Time.deltaTime);
    }
}
