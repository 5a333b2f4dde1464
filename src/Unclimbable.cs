using UnityEngine;

// Marks a wall as one you cannot climb no matter how fast you run. The component
// carries no data; its presence is the marker.
public class Unclimbable : MonoBehaviour
{
}
