/*
 * Tableau column slot that accepts only a KING when empty and otherwise passes the placement check
 * down to the cards stacked in it.
 */
using UnityEngine;

public class ColumnCell : Container
{
	public ColumnCell () {}

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		containerType = ContainerTypes.COLUMN;
	}
	
	public override void TakeCards( Card card )
	{
		Debug.Log( name + ".TakeCards " + card );
		Debug.Log( "Cards.Count=" + Cards.Count );
		// A drop onto an occupied slot is refused by sending the card back to its saved state with
		// Undo.
		if ( Cards.Count == 0 )
		{
			Debug.Log( "card.colNumber = " + colNumber );
			card.colNumber = colNumber;
			base.TakeCards( card );
			Debug.Log( "card.column = " + transform );
			card.column = transform;
			Debug.Log( "card.containerType = " + containerType );
			card.containerType = containerType;
		}
		else
		{
			card.Undo();
		}
	}
	
	public override Container testCard( Card card )
	{
		Container res = null;
		if ( cards.Count > 0 )
		{
			res = cards.Get( 0 ).testCard( card );
		}
		else if ( card.Value == Container.KING )
		{
			res = this;
		}
		return res;
	}
}
