/*
 * Saves a numbered PNG screenshot whenever the A key is pressed.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour 
{
    private int screenshotCount;
    private void Update() 
    {
        if (Input.GetKeyDown(KeyCode.A)) 
        {
            string filename;
            // Skips names already taken: if screenshot1 and screenshot2 exist, the next press
            // writes screenshot3.png.
            do 
            {
                screenshotCount++;
                filename = "screenshot" + screenshotCount + ".png";
            } while(System.IO.File.Exists(filename));
            
            Application.CaptureScreenshot(filename);
        }
    }
}
