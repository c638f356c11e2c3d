/*
 * Test scene that fills the game result box with fixed sample values on start, all passed as
 * strings, and quits the application from a button.
 */
using UnityEngine;

public class TestScene : MonoBehaviour
{

    GameResultBox resultBox;

    // Use this for initialization
    void Start()
    {
        resultBox = GameObject.Find("GameResultBox").GetComponent<GameResultBox>();
        var data = new JSONObject();
        data.AddField("steps", "120");
        data.AddField("time", "5:45");
        data.AddField("score", "760");
        data.AddField("record", "3509");
        resultBox.setDataValues(data);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void onQuitClick()
    {
        // Application.Quit has no effect when running in the editor.
        Application.Quit();
    }
}
