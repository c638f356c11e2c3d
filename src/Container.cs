using UnityEngine;

/// <summary>
/// A pile or a card that holds cards. Columns, the stock and the waste are chains: they hold their
/// bottom card, and each card holds the next one; a foundation holds its cards directly.
/// </summary>
public class Container : MonoBehaviour
{
	public delegate void MethodOnTaked( Card card );

	public event MethodOnTaked OnTaked;

	public const int KING = 13;
	public const int ACE = 14;
	public const float MOVE_TIME = 0.3f;
	// A card on a face-up card in a column lies this much lower, so the card beneath stays readable.
	const float OPENED_CARD_DY = 30f;

	public CardsList cards = new CardsList();
	public int containerType;
	public int colNumber;
	public bool isAcceptCards = true;
	public Container container;
	public RectTransform rectTransform;

	public CardsList Cards
	{
		get {
			return cards;
		}
	}

	public Rect rect
	{
		get {
			return rectTransform.rect;
		}
	}

	// Use this for initialization
	public virtual void Start ()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	public Container GetContainer()
	{
		return container;
	}

	public void RemoveCard( Card card )
	{
		cards.Remove( card );
	}

	/// <summary>
	/// The pile's top card, or null when the pile is empty.
	/// </summary>
	public Card GetTopCard()
	{
		if ( cards.Count == 0 )
		{
			return null;
		}
		Card card = cards.Get( cards.Count - 1 );
		Card top = card.GetTopCard();
		return top != null ? top : card;
	}

	public int GetCardsCount()
	{
		int count = 0;
		for ( int i = 0; i < cards.Count; i++ )
		{
			count += 1 + cards.Get( i ).GetCardsCount();
		}
		return count;
	}

	public virtual void TakeCards( Card card )
	{
		TakeCards( card, true, true, MOVE_TIME );
	}

	public virtual void TakeCards( Card card, bool animated, bool playSound, float aniTime )
	{
		card.SetContainer( this );
		cards.Add( card );
		card.transform.SetParent( transform );
		card.ColumnNumber = colNumber;
		bool onOpenedInColumn = this is Card && ((Card) this).isOpened && colNumber > 0;
		card.LocalMove( new Vector2( 0f, onOpenedInColumn ? -OPENED_CARD_DY : 0f ), animated, playSound, aniTime );
		if ( OnTaked != null )
		{
			OnTaked( card );
		}
	}

	/// <summary>
	/// The container that takes the card, or null; a plain container takes nothing.
	/// </summary>
	public virtual Container testCard( Card card )
	{
		return null;
	}

	public float DistanceFor( Container other )
	{
		return Vector2.Distance( transform.position, other.transform.position );
	}
}
