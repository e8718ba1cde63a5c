/*
 * Shows text messages on two canvases found by name in Start. Each message prefab is made once for
 * the headset canvas and once for the screen canvas, so AddMessage depends on Start having run.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour {

    static Canvas canvasHMD;
    public static Canvas canvasScreen;

    void Start() {
        canvasHMD = GameObject.Find("CanvasHMD").GetComponent<Canvas>();
        canvasScreen = GameObject.Find("CanvasScreen").GetComponent<Canvas>();
    }

    public static void AddMessage(string text) {

        GameObject newMessage = (GameObject)Instantiate(Resources.Load("UI/GUIMessage"));

        newMessage.GetComponent<MessageFader>().newText = text;

        // Cloned after the text is set, so both copies carry it. Only the headset copy gets
        // VRMode.
        GameObject screenMessage = Instantiate(newMessage);

        newMessage.transform.SetParent(canvasHMD.transform, false);
        screenMessage.transform.SetParent(canvasScreen.transform, false);

        newMessage.GetComponent<MessageFader>().VRMode = true;
    }

    void Update() {

    }
}
