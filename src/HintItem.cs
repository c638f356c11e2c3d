using UnityEngine;
using DG.Tweening;

/// <summary>
/// A possible move: a card and the container that takes it.
/// </summary>
public class HintItem
{
	const float BLINK_TIME = 0.3f;
	const float BLINK_FADE = 0.3f;

	Card card;
	Container target;

	public HintItem( Card card, Container target )
	{
		this.card = card;
		this.target = target;
	}

	public Card GetCard
	{
		get {
			return card;
		}
	}

	public Container GetTarget
	{
		get {
			return target;
		}
	}

	public string IdName
	{
		get {
			return card.name + "->" + target.name;
		}
	}

	/// <summary>
	/// The card blinks, and so does the target when it is a card.
	/// </summary>
	public void show()
	{
		Debug.Log( "HintItem.show " + IdName );
		Blink( card );
		if ( target is Card )
		{
			Blink( (Card) target );
		}
	}

	void Blink( Card c )
	{
		c.Fade( BLINK_FADE, BLINK_TIME ).OnComplete( () => c.Fade( 1f, BLINK_TIME ) );
	}

	public override string ToString()
	{
		return IdName;
	}
}
