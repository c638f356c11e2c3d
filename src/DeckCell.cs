/*
 * Deck slot that marks each card it receives with the DECK container type before storing it.
 */
using UnityEngine;

public class DeckCell : Container
{
	public DeckCell () {}

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		containerType = ContainerTypes.DECK;
	}
	public override void TakeCards( Card card )
	{
		card.containerType = containerType;
		base.TakeCards( card );
	}
}
