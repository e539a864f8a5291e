using UnityEngine;

/// <summary>
/// Shows a frame-time and FPS readout in the top-left corner using immediate-mode GUI.
/// </summary>
class FpsCalculateur : MonoBehaviour
{
    private float deltaTime;

    private void Update()
    {
        // Moving average weighted 0.1 toward each new frame time, e.g. 0.020 with a 0.030 s frame
        // becomes 0.021, which steadies the display.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    private void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        // Label height and font size are 2% of screen height in integer pixels, e.g. 1080 × 2 /
        // 100 gives 21.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = Color.white;

        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
