using UnityEngine;

/// <summary>
/// Tracer: a unit-long model along its z axis, stretched from start to end.
/// </summary>
public class CLIENT_PRJ_Bullet : MonoBehaviour {
    public float lifetime = 0.1f;

    public void UpdatePositions(Vector3 start, Vector3 end) {
        transform.position = (start + end) / 2;
        transform.rotation = Quaternion.LookRotation(end - start);
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, Vector3.Distance(start, end));
    }

    private void Update() {
        lifetime -= Time.deltaTime;
        if (lifetime < 0) {
            Destroy(gameObject);
        }
    }
}
