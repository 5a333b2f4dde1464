using UnityEngine;

/// <summary>
/// Lets characters stand in each other's space instead of wedging there.
///
/// A character controller is never pushed by another controller, so a character that lands on top of another
/// would stay perched there. When the contact is from above - a hit normal pointing up, on the player or enemy
/// layer - this slides the character sideways, away from the other one's centre, for a short while. A contact at
/// the side is left alone: that is where characters are supposed to stop.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class CharacterSeparation : MonoBehaviour
{
    [Tooltip("Sideways speed applied while perched on another character.")]
    public float slideSpeed = 4.5f;
    [Tooltip("How long a single contact keeps pushing, so the slide survives a frame without contact.")]
    public float slideTime = 0.18f;
    [Tooltip("Contact normals flatter than this are walls, not somebody's head.")]
    public float minUpNormal = 0.5f;
    [Tooltip("Never slide out over thin air: a character shoved off a ledge would fall out of the level.")]
    public bool stopAtLedges = true;

    CharacterController controller;
    int playerLayer = -1, enemyLayer = -1;
    float slideVelocity, slideUntil = -10f;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        playerLayer = LayerMask.NameToLayer("Player");
        enemyLayer = LayerMask.NameToLayer("Enemy");
    }

    void LateUpdate()
    {
        // Once the slide window closes, nothing moves; a contact has to renew it. A disabled
        // controller must not be moved at all.
        if (Time.time >= slideUntil || !controller.enabled) return;
        int dir = slideVelocity >= 0f ? 1 : -1;
        // When the way ahead has no ground, the slide is cancelled outright rather than paused, so
        // it does not resume the next frame.
        if (stopAtLedges && !GroundAhead(dir)) { slideUntil = -10f; return; }
        controller.Move(new Vector3(slideVelocity * Time.deltaTime, 0f, 0f));
    }

    bool GroundAhead(int dir)
    {
        // The ray starts 0.35 past the controller's edge and 0.6 up, and reaches 2 down, so a drop
        // deeper than about 1.4 counts as a ledge.
        Vector3 from = transform.position + new Vector3(dir * (controller.radius + 0.35f), 0.6f, 0f);
        return Physics.Raycast(from, Vector3.down, 2f, PlayerController.EnvironmentMask, QueryTriggerInteraction.Ignore);
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.normal.y < minUpNormal) return;
        int layer = hit.gameObject.layer;
        if (layer != playerLayer && layer != enemyLayer) return;
        // With exactly equal x the slide goes right, so two stacked characters never stay stuck
        // with no direction.
        float dx = transform.position.x - hit.collider.transform.position.x;
        slideVelocity = (dx >= 0f ? 1f : -1f) * slideSpeed;
        slideUntil = Time.time + slideTime;
    }
}
