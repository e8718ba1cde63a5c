/*
 * Mirrors Unity log messages into an on-screen panel. While the component is enabled, messages
 * from Application.logMessageReceived and calls to the static Log methods go into a bounded static
 * queue. The queue is rejoined into one string, which OnGUI draws over the left third of the
 * screen. Each logged message reveals the panel, and a button toggles it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Show Log on GUI in Default Unity setup, Main function
/// </summary>
public class GUILogger : MonoBehaviour
{
    public static string output = string.Empty;
    public static string stack = string.Empty;
    public static int maxLines = 30;
    private static string myLog = string.Empty;
    private static Queue myLogQueue = new Queue();
    private static bool hidden = true;
    private static bool isEnabled = false;

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
        isEnabled = true;
    }
    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
        isEnabled = false;
    }

    /// <summary>
    /// Joins all arguments with " | " and writes null as "Null", so Log(1, null) logs "1 | Null".
    /// </summary>
    public static void Log(params object[] obj)
    {
        var val = obj[0] == null ? "Null" : obj[0].ToString();
        for (var i = 1; i < obj.Length; i++)
        {
            val += " | " + (obj[i] == null ? "Null" : obj[i].ToString());
        }

        Log<string>(val, string.Empty, LogType.Log);
    }

    public static void Log<T>(T obj, string stackTrace = "", LogType type = LogType.Log)
    {
        // isEnabled is only set by OnEnable, so messages logged while no instance is enabled are
        // dropped.
        if (!isEnabled)
        {
            return;
        }

        output = (obj == null ? "Null" : obj.ToString());
        stack = stackTrace;

        string newLine = type == LogType.Log ? string.Empty : " [" + type + "] : ";
        newLine += output;
        newLine = "\n" + newLine;
        myLogQueue.Enqueue(newLine);

        // An exception's stack trace is queued as a second entry, so it uses two of the maxLines
        // slots.
        if (type == LogType.Exception)
        {
            newLine = "\n" + stackTrace;
            myLogQueue.Enqueue(newLine);
        }

        // Drops the oldest entries first. With maxLines 30 and 31 queued, one is removed.
        while (myLogQueue.Count > maxLines)
        {
            myLogQueue.Dequeue();
        }

        // The string is rebuilt from the queue each time so it stays in step after trimming.
        myLog = string.Empty;

        foreach (string log in myLogQueue)
        {
            myLog += log;
        }

        hidden = false;
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        Log<string>(logString, stackTrace, type);
    }

    void OnGUI()
    {
        if (!hidden)
        {
            GUI.TextArea(new Rect(0, 0, Screen.width / 3, Screen.height), myLog);

            if (GUI.Button(new Rect(Screen.width - 100, 10, 80, 20), "Hide"))
            {
                hide(true);
            }
        }
        else
        {
            if (GUI.Button(new Rect(Screen.width - 100, 10, 80, 20), "Show"))
            {
                hide(false);
            }
        }
    }

    public void hide(bool shouldHide)
    {
        hidden = shouldHide;
    }
}
