using UnityEngine;

/// <summary>
/// A card's snapshot, for undo and for saving: the saved game, its history and the server's deals
/// use toJSON and fromJSON.
/// </summary>
public class CardState
{
	public Card card;
	public int cardValue;
	public bool isOpened;
	public string Tag;
	public Transform Parent;
	public Vector2 Position;
	public Container CardContainer;
	public string containerName;
	public int score;
	public bool isPlayMoveSound = true;
	public CardState LinkedState;

	public CardState SaveState( Card card )
	{
		this.card = card;
		cardValue = card.CardValue;
		isOpened = card.isOpened;
		Tag = card.tag;
		Parent = card.transform.parent;
		Position = card.transform.localPosition;
		CardContainer = card.GetContainer();
		containerName = CardContainer != null ? CardContainer.name : null;
		return this;
	}

	public CardState Clone()
	{
		return (CardState) MemberwiseClone();
	}

	public CardState Clone( int score )
	{
		CardState state = Clone();
		state.score = score;
		return state;
	}

	/// <summary>
	/// A waste-recycle entry: its card is a placeholder with the value -1.
	/// </summary>
	public CardState SetDeckUndo()
	{
		card = new Card();
		card.CardValue = -1;
		cardValue = -1;
		return this;
	}

	public JSONObject toJSON()
	{
		JSONObject json = new JSONObject();
		json.AddField( "value", cardValue );
		json.AddField( "opened", isOpened );
		json.AddField( "tag", Tag != null ? Tag : "Untagged" );
		if ( containerName != null )
		{
			json.AddField( "container", containerName );
		}
		json.AddField( "x", Position.x );
		json.AddField( "y", Position.y );
		json.AddField( "score", score );
		if ( LinkedState != null )
		{
			json.AddField( "linked", LinkedState.toJSON() );
		}
		return json;
	}

	/// <summary>
	/// The container is found again by its name, as is the linked state's.
	/// </summary>
	public CardState fromJSON( JSONObject json )
	{
		cardValue = (int) json.GetField( "value" ).i;
		isOpened = json.GetField( "opened" ).b;
		Tag = json.GetField( "tag" ).str;
		Position = new Vector2( json.GetField( "x" ).f, json.GetField( "y" ).f );
		score = (int) json.GetField( "score" ).i;
		if ( json.GetField( "container" ) != null )
		{
			containerName = json.GetField( "container" ).str;
			GameObject go = GameObject.Find( containerName );
			CardContainer = go != null ? go.GetComponent<Container>() : null;
		}
		if ( json.GetField( "linked" ) != null )
		{
			LinkedState = new CardState().fromJSON( json.GetField( "linked" ) );
		}
		return this;
	}
}
