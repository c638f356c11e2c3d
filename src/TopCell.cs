/*
 * Foundation slot that builds one suit upward from the ACE and raises OnTakeCards after a card is
 * placed.
 */
using UnityEngine;

public class TopCell : Container
{
	public delegate void MethodOnTakeCards( Card card );

	public event MethodOnTakeCards OnTakeCards;

	public TopCell () {}

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		containerType = ContainerTypes.TOP;
	}
	public override void TakeCards( Card card )
	{
		Debug.Log( name + ".TakeCards card:" + card );
		
		base.TakeCards( card );
		Debug.Log( "card.column=" + transform );
		card.column = transform;
		if ( this.OnTakeCards != null )
		{
			Debug.Log( "call OnTakeCards" );
			this.OnTakeCards( card );
		}
		card.containerType = containerType;
	}

	public override Container testCard( Card card )
	{
		Container res = null;
		// Only a single card with nothing stacked on it can go up here; for example, a card valued
		// 106 is accepted when the last card here is 105.
		if ( card.cards.Count == 0 )
		{
			if ( cards.Count > 0 )
			{
				Card c = cards.Get( cards.Count - 1 );
				if ( card.Suite == c.Suite && ( c.Value == ACE && card.Value == 2 || c.Value == card.Value - 1 ) )
				{
					res = this;
				}
			}
			else if ( card.Value == ACE )
			{
				res = this;
			}
		}
		return res;
	}
}
