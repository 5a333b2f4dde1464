using UnityEngine;

/// <summary>
/// Makes an enemy carry a door's key: when it dies, the key falls where it stood.
/// </summary>
[RequireComponent(typeof(Health))]
public class KeyCarrier : MonoBehaviour
{
    public GameObject keyPrefab;
    public Vector3    dropOffset = new Vector3(0f, 1.2f, 0f);

    void Awake()
    {
        // RequireComponent ensures the Health is present here.
        GetComponent<Health>().Died += Drop;
    }

    void OnDestroy()
    {
        var hp = GetComponent<Health>();
        // The Health may already be gone during teardown, hence the check.
        if (hp != null) hp.Died -= Drop;
    }

    // Drops where it actually fell, a little above the body.
    void Drop()
    {
        if (keyPrefab == null) return;
        // Placed where the body is at the moment of death, upright.
        Instantiate(keyPrefab, transform.position + dropOffset, Quaternion.identity);
    }
}
