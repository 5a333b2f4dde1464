using UnityEngine;

/// <summary>
/// Marks a wall the dash cannot go through, and the jump can.
/// </summary>
public class JumpOnlyWall : MonoBehaviour
{
}
