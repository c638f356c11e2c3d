/*
 * Raises OnQuit with this box, if anyone subscribed, then asks Unity to quit the application.
 */
using UnityEngine;

public class QuitBox : DialogBox
{
    public delegate void MethodOnQuit(DialogBox dialogBox);
    public event MethodOnQuit OnQuit;

    public void onQuitClick()
    {
        if(null != OnQuit)
        {
            OnQuit(this);
        }
        Application.Quit();
    }
}
