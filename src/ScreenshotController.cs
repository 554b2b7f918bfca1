/*
 * Holds the screenshot file name, which is joined to Application.persistentDataPath with a slash
 * to form its full path.
 */
using UnityEngine;
using Gravity.DOB;

public static class ScreenshotController {
    public static void CaptureGameshot()
    {
    }
    public static string ScreenshotName = "screenshot.png";

    public static void ShareScreenshotWithText(string text, string link)
    {
        string screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
    }

}
