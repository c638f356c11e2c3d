/*
 * Result dialog that copies the string values of the steps, time, score and record JSON fields
 * into its four text labels.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening; 
using DG.Tweening.Plugins.Options;

public class GameResultBox : DialogBox
{
	public Text txtStepsValue;
	public Text txtTimeValue;
	public Text txtScoreValue;
	public Text txtRecordValue;

	public void setDataValues( JSONObject data )
	{
		txtStepsValue.text = data.GetField("steps").str;
		txtTimeValue.text = data.GetField("time").str;
		txtScoreValue.text = data.GetField("score").str;
		txtRecordValue.text = data.GetField("record").str;
	}
}
