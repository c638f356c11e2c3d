/*
 * Holds a container's cards in order, plus one static dictionary shared by every list that keeps
 * the last card added for each value. Enumerating yields each card's CardValue, not the card.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Cards in order, enumerated by their values, and a cache of every card by value.
/// </summary>
public class CardsList : IEnumerable
{
	static Dictionary<int, Card> cache = new Dictionary<int, Card>();

	List<Card> list = new List<Card>();

	public int Count
	{
		get {
			return list.Count;
		}
	}

	public Card Get( int index )
	{
		return list[index];
	}

	public void Add( Card card )
	{
		list.Add( card );
	}

	public void Remove( Card card )
	{
		list.Remove( card );
	}

	public void Clear()
	{
		list.Clear();
	}

	public IEnumerator GetEnumerator()
	{
		// A copy of the list is walked, so a card removed during the loop doesn't break the
		// enumeration.
		foreach ( Card card in list.ToArray() )
		{
			yield return card.CardValue;
		}
	}

	public static void AddToCache( Card card )
	{
		cache[card.CardValue] = card;
	}

	public static Card GetByValue( int cardValue )
	{
		Card card;
		return cache.TryGetValue( cardValue, out card ) ? card : null;
	}

	public static void ClearCache()
	{
		cache.Clear();
	}
}
