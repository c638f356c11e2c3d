/*
 * Fills the statistics labels from a JSON object of game totals and records, and hides the box
 * when the overlay is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsBox : DialogBox
{
    public Text txtWinGamesValue;
    public Text txtWinGamesProcValue;
    public Text txtTotalGamesValue;
    public Text txtMinGameTime;
    public Text txtMinGameSteps;
    public Text txtGameRecord;

    public void onOverlayClick()
    {
        Debug.Log("onOverlayClick");
        hide();
    }

    public void setDataValues(JSONObject data)
    {
        txtWinGamesValue.text = data.GetField("winGames").i.ToString();
        // Skips the division when no games were played; e.g. 2 wins of 3 games gives 66.666…,
        // shown as 66.7% because the format keeps one optional decimal.
        if(data.GetField("totalGames").i > 0)
        {
            txtWinGamesProcValue.text = string.Format("{0:0.#}%", 100f * data.GetField("winGames").i / data.GetField("totalGames").i);
        }
        else
        {
            txtWinGamesProcValue.text = "0%";
        }
        txtTotalGamesValue.text = data.GetField("totalGames").i.ToString();
        // minTime is shown as stored text, not formatted from a number.
        txtMinGameTime.text = data.GetField("minTime").str;
        txtMinGameSteps.text = data.GetField("minSteps").i.ToString();
        txtGameRecord.text = data.GetField("record").i.ToString();
    }
}
