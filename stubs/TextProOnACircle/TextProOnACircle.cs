// Stand-in for TextProOnACircle (Text Pro On A Circle): bends a TextMeshPro text round a circle; the bending is not drawn.
using UnityEngine;

public class TextProOnACircle : MonoBehaviour
{
}
