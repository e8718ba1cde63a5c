using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a message, keeps it a short while, fades it out, then removes it.
/// </summary>
public class MessageFader : MonoBehaviour {

    public string newText;
    public bool VRMode;

    // Seconds shown at full strength, then seconds taken to fade out.
    float showTime = 2.0f;
    float fadeTime = 1.0f;
    float timer = 0.0f;
    Text text;

    void Start() {
        text = GetComponent<Text>();
        text.text = newText;
    }

    void Update() {
        timer += Time.deltaTime;
        if (timer > showTime) {
            Color color = text.color;
            color.a = Mathf.Clamp(1 - (timer - showTime) / fadeTime, 0, 1);
            text.color = color;
            if (color.a <= 0) {
                Destroy(gameObject);
            }
        }
    }
}
