using UnityEngine;
using UnityEngine.UI;

public class CLIENT_HitMarkerScript : MonoBehaviour {
    public static CLIENT_HitMarkerScript Instance;

    // Serialized Fields
    public Image hitMarker;
    public float fadeSpeed = 5f;

    private void Awake() {
        Instance = this;
    }

    public void TriggerHitMarkerBasic() {
        hitMarker.color = new Color(1, 1, 1, 1);
    }

    private void Update() {
        hitMarker.color = new Color(1, 1, 1, Mathf.Max(0, hitMarker.color.a - fadeSpeed * Time.deltaTime));
    }
}
