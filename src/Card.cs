/*
 * Represents one playing card that is also a container for a stack of other cards. Suit and rank
 * are packed into one integer and drawn onto child "front" and "back" objects. Create builds a
 * card from a prefab, and ChangeCardValue fills in its face. Flip, Move and LocalMove run DOTween
 * animations and raise OnFlipFinish or OnMoveFinish when they finish. testCard decides whether a
 * dragged card may be placed here, passing the check down the stack. For undo, SetPrevState saves
 * a CardState, and Undo or ApplyState restores it and re-links the card to the saved container and
 * column.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Lean.Localization;

public class Card : Container
{
	public delegate void MethodOnStarted(Card card);
	public delegate void MethodOnFlipFinish(Card card);
	public delegate void MethodOnMoveFinish(Card card);

	public event MethodOnStarted OnStarted;
	public event MethodOnFlipFinish OnFlipFinish;
	public event MethodOnMoveFinish OnMoveFinish;
	
	const string CARD_NAME = "Card";
	const string cardPrefabFile = "Card";
	public int num = 0;
	const float V = 3000f;
	/// <summary>
	/// isOpened toggles as soon as Flip starts, not when its animation ends, so OpenCard and
	/// CloseCard see the new face at once.
	/// </summary>
	public bool isOpened = false;
	/// <summary>
	/// True only while an animated Move or LocalMove is running; the tween's completion callback
	/// clears it.
	/// </summary>
	public bool isBusy = false;
	const string CARD_PATH = "cards/";
	const float ROTATE_TIME = 0.1f;
	const float MAX_Z_ROTATE_ANGLE = 7f;
	const float ROTATE_ANGLE = 90f;
	/// <summary>
	/// When true, every flip and move ends with a random tilt between -7 and 7 degrees around Z.
	/// </summary>
	public bool isRotateRandomZ = false;

	public bool IsRotateRandomZ
	{
		get
		{
			return isRotateRandomZ;
		}
		set
		{
			isRotateRandomZ = value;
		}
	}
	public Transform column
	{
		get;
		set;
	}
	
	/// <summary>
	/// Removes the card from the previous container first, so the card is never listed in two
	/// containers.
	/// </summary>
	public void SetContainer(Container container)
	{
		if ( this.container != null )
		{
			this.container.RemoveCard(this);
		}
		this.container = container;
	}

	/// <summary>
	/// Snapshot read by Undo and UndoParent; it stays null until SetPrevState is called.
	/// </summary>
	CardState state;
	public CardState PrevState
	{
		get {
			return this.state;
		}
		set {
			this.state = value;
		}
	}

	/// <summary>
	/// Packed as suit * 100 + rank; for example 312 gives Suite 3 and Value 12.
	/// </summary>
	int cardValue;

	public int Suite
	{
		get {
			return cardValue / 100;
		}
		set {
			// Keeps the current rank: setting Suite to 2 on 312 gives 212.
			cardValue = value * 100 + Value;
		}
	}

	public bool SuiteBlack
	{
		get {
			// Suits above 2 count as black and the rest as red, which matches the text colour
			// chosen in ChangeCardValue.
			return Suite > 2;
		}
	}

	public bool SuiteRed
	{
		get {
			return Suite < 3;
		}
	}

	public bool isBlackAndRed(Card card)
	{
		return SuiteBlack && card.SuiteRed || SuiteRed && card.SuiteBlack;
	}

	public int Value
	{
		get {
			return cardValue % 100;
		}
		set {
			cardValue = Suite * 100 + value;
		}
	}

	public int ColumnNumber
	{
		get {
			return this.colNumber;
		}
		// The new column passes down the stack: each other card held here is looked up by its
		// value and given the same column, and its own setter repeats this for the cards it holds.
		// A positive number also re-binds column to the scene object Columns/Col<n>; zero or less
		// leaves column unchanged.
		set {
			this.colNumber = value;
			Card card = null;
			foreach ( int item in this.cards )
			{
				if ( item != this.cardValue )
				{
					card = CardsList.GetByValue( item );
					card.ColumnNumber = value;
				}
			}
			if ( this.colNumber > 0 )
			{
				column = GameObject.Find( "Columns/Col" + this.colNumber ).transform;
			}
		}
	}
	
	public int CardValue {
		get {
			return cardValue;
		}
		set {
			cardValue = value;
		}
	}
	
	public Card SetTag( string tagValue )
	{
		base.tag = tagValue;
		return this;
	}
	
	Transform back;
	Transform front;
	AudioSource snd;
	
	Sequence seq;

	public Card ( ) {}

	public static Card FindCard( int cardValue )
	{
		return CardsList.GetByValue( cardValue );
	}
	
	/// <summary>
	/// Instantiates the card prefab and marks the card as not accepting dropped cards;
	/// ChangeCardValue then sets its name and face.
	/// </summary>
	public static Card Create( int cardValue )
	{
		GameObject obj = UIUtils.CreateObjectFromPrefab( cardPrefabFile );
		Card card = obj.GetComponent<Card>();
		card.isAcceptCards = false;
		card.ChangeCardValue( cardValue );
		return card;
	}
	
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		snd = GetComponent<AudioSource>();
		
		// rectTransform is taken from the back child rather than from the card root.
		rectTransform = getBack().gameObject.GetComponent<RectTransform>();
		if ( this.OnStarted != null )
		{
			this.OnStarted( this );
		}
	}
	
	public Card ChangeCardValue( int cardValue )
	{
		// The object is named Card<value>, for example Card312.
		this.cardValue = cardValue;
		name = CARD_NAME + cardValue;
		int suite = this.Suite;
		int val = this.Value;
		GameObject target;
		Sprite sp;
		
		target = getFront().Find("suit").gameObject;
		sp = loadSprite( "s" + suite );
		target.GetComponent<Image>().sprite = sp;
		
		target = getFront().Find("image").gameObject;
		// Only face cards (rank above 10 and below ACE) load their own picture, chosen by the full
		// card value. Other ranks keep the suit sprite loaded above as the main image, and the
		// ace's image is shrunk to 0.68.
		if ( val > 10 && val < Container.ACE )
		{
			sp = loadSprite( cardValue.ToString() );
		}
		if ( val == Container.ACE )
		{
			float size = 0.68f;
			target.transform.localScale = new Vector2( size, size );
		}
		target.GetComponent<Image>().sprite = sp;
		
		target = getFront().Find("val").gameObject;
		// Ranks 11, 12, KING and ACE show localized words instead of the number.
		string txt = val.ToString();
		switch ( val )
		{
			case 11:
				txt = LeanLocalization.GetTranslationText( "Валет" );
			break;
			case 12:
				txt = LeanLocalization.GetTranslationText( "Дама" );
			break;
			case Container.KING:
				txt = LeanLocalization.GetTranslationText( "Король" );
			break;
			case Container.ACE:
				txt = LeanLocalization.GetTranslationText( "Туз" );
			break;
		}
		// The two-digit 10 is shifted 5 units left.
		if ( val == 10 )
		{
			Vector2 pos = target.transform.localPosition;
			pos.x -= 5f;
			target.transform.localPosition = pos;
		}
		Text text = target.GetComponent<Text>();
		text.text = txt;
		text.color = suite <= 2 ? Color.red : Color.black;
		return this;
	}
	
	public Card Flip()
	{
		return this.Flip( true );
	}
	
	public Card Flip( bool animated )
	{
		// arr[0] is the side now showing and arr[1] the side to reveal. The first turns edge-on to
		// 90 degrees, then the second turns back to 0, and both keep the same random Z tilt.
		Transform [] arr;
		if ( isOpened )
		{
			arr = new Transform []{ getFront(), getBack() };
		}
		else
		{
			arr = new Transform []{ getBack(), getFront() };
		}
		
		seq = DOTween.Sequence();
		float rndZ = isRotateRandomZ ? Random.Range( -MAX_Z_ROTATE_ANGLE, MAX_Z_ROTATE_ANGLE ) : 0f;
		if ( animated )
		{
			seq = DOTween.Sequence();
			seq.Append( arr[0].DOLocalRotate( new Vector3( 0, ROTATE_ANGLE, rndZ ), ROTATE_TIME ) );
			seq.Append( arr[1].DOLocalRotate( new Vector3( 0, 0, rndZ ), ROTATE_TIME ) );
			seq.OnComplete(() => {
				isBusy = false;
				if ( OnFlipFinish != null )
				{
					OnFlipFinish( this );
				} } );
		}
		else
		{
			isBusy = false;
			arr[0].eulerAngles = new Vector3( 0, ROTATE_ANGLE, rndZ );
			arr[1].eulerAngles = new Vector3( 0, 0, rndZ );
			if ( OnFlipFinish != null )
			{
				OnFlipFinish( this );
			}
		}
		isOpened = !isOpened;
		return this;
	}
	
	public Card Move( Vector2 pos )
	{
		return Move( pos, true, Container.MOVE_TIME );
	}

	public Card Move( Vector2 pos, bool animated, float aniTime )
	{
		if ( animated )
		{
			// isBusy stays true until the tween's OnComplete runs, which then raises OnMoveFinish;
			// the non-animated branch raises it at once.
			isBusy = true;
			// The third argument snaps the tween to whole-number positions.
			base.transform.DOMove( pos, aniTime, true ).OnComplete(() => { isBusy = false;
				if ( OnMoveFinish != null )
				{
					OnMoveFinish( this );
				}
			});
			if ( snd )
			{
				snd.Play();
			}
		}
		else
		{
			base.transform.position = pos;
			if ( OnMoveFinish != null )
			{
				OnMoveFinish( this );
			}
		}
		// The tilt tween runs in both branches and resets or re-randomizes the Z rotation.
		float rndZ = isRotateRandomZ ? Random.Range( -MAX_Z_ROTATE_ANGLE, MAX_Z_ROTATE_ANGLE ) : 0f;
		base.transform.DOLocalRotate( new Vector3( 0, 0, rndZ ), ROTATE_TIME );
		return this;
	}
	
	public Card LocalMove( Vector2 pos, bool animated, bool playSound, float aniTime )
	{
		if ( animated )
		{
			isBusy = true;
			// Moving the card's column to last sibling draws it over the other columns while the
			// card travels.
			if ( column != null )
			{
				column.SetAsLastSibling();
			}
			base.transform.DOLocalMove( pos, aniTime, true ).SetEase( Ease.InOutCirc ).OnComplete(() => { isBusy = false;
				if ( OnMoveFinish != null )
				{
					OnMoveFinish( this );
				}
			});
			if ( playSound && snd )
			{
				snd.Play();
			}
		}
		else
		{
			base.transform.localPosition = pos;
			if ( OnMoveFinish != null )
			{
				OnMoveFinish( this );
			}
		}
		float rndZ = isRotateRandomZ ? Random.Range( -MAX_Z_ROTATE_ANGLE, MAX_Z_ROTATE_ANGLE ) : 0f;
		base.transform.DOLocalRotate( new Vector3( 0, 0, rndZ ), ROTATE_TIME );
		return this;
	}
	
	/// <summary>
	/// Shakes the card in place: each of three rounds moves it -10, +20 and -10 units on X relative
	/// to where it is, so it ends where it started. Each round takes 0.08 seconds.
	/// </summary>
	public Card Trepihanie()
	{
		Sequence seq = DOTween.Sequence();
		int max = 10;
		float time = 0.02f;
		Vector2 first = new Vector2( -max, 0f );
		Vector2 second = new Vector2( 2 * max, 0f );
		for ( int i = 0; i < 3; i++ )
		{
			seq.Append( base.transform.DOLocalMove( first, time, true ).SetRelative() );
			seq.Append( base.transform.DOLocalMove( second, time * 2, true ).SetRelative() );
			seq.Append( base.transform.DOLocalMove( first, time, true ).SetRelative() );
		}
		return this;
	}
	
	/// <summary>
	/// Gives this card's column to the incoming card and its stack before handing it to the base
	/// container, then copies this card's container type onto it.
	/// </summary>
	public override void TakeCards( Card card )
	{
		Debug.Log( name + ".TakeCards " + card );
		if ( card != null )
		{
			card.SetColNumber( colNumber );
			base.TakeCards( card );
			card.containerType = containerType;
		}
	}

	public Card SetColNumber( int colNumber )
	{
		this.ColumnNumber = colNumber;
		return this;
	}
	
	public Card OpenCard()
	{
		return OpenCard( true );
	}

	public Card OpenCard( bool animated )
	{
		if ( !isOpened )
		{
			Flip( animated );
			
		}
		return this;
	}

	public Card CloseCard()
	{
		return CloseCard( true );
	}

	public Card CloseCard( bool animated )
	{
		if ( isOpened )
		{
			Flip( animated );
		}
		return this;
	}
	
	public Card MoveInHierarchy( bool top )
	{
		int hierarchy = top ? 1000 : 100;
		base.transform.SetSiblingIndex( hierarchy );
		return this;
	}
	
	public CardState GetCurrentState()
	{
		CardState st = new CardState();
		st.SaveState( this );
		return st;
	}

	public Card SetPrevState()
	{
		return this.SetPrevState( 0 );
	}

	/// <summary>
	/// Saves a fresh snapshot of the card and stores score on it.
	/// </summary>
	public Card SetPrevState( int score )
	{
		this.state = GetCurrentState();
		this.state.score = score;
		return this;
	}
	
	public Card Undo()
	{
		return this.Undo( true );
	}
	
	public Card Undo( bool playMoveSound )
	{
		Debug.Log( name + ".Undo" );
		// SetPrevState must have been called first. The flag is written into the stored state, so
		// ApplyState plays or skips the move sound.
		this.state.isPlayMoveSound = playMoveSound;
		return this.ApplyState( this.state );
	}
	
	public Card UndoParent()
	{
		base.transform.SetParent( this.state.Parent );
		return this;
	}
	
	public Card ApplyState( CardState state )
	{
		return this.ApplyState( state, true );
	}
	
	/// <summary>
	/// Restores the face, tag, parent and local position. It then moves the card from its current
	/// container's list to the saved container's list and takes that container's type and column
	/// number, which also passes to cards stacked on it. state.CardContainer must be set.
	/// </summary>
	public Card ApplyState( CardState state, bool animated )
	{
		if ( state.isOpened )
		{
			this.OpenCard( animated );
		}
		else
		{
			this.CloseCard();
		}
		base.tag = state.Tag;
		if ( state.Parent != null )
		{
			base.transform.SetParent( state.Parent );
		}
		this.LocalMove( state.Position, animated, state.isPlayMoveSound, MOVE_TIME );
		if ( container != null )
		{
			container.cards.Remove( this );
		}
		container = state.CardContainer;
		containerType = container.containerType;
		container.cards.Add( this );
		this.ColumnNumber = container.colNumber;

		return this;
	}
	
	void OnApplyStateMoveFinish( Card card )
	{
		base.transform.SetParent( this.state.Parent );
	}

	public bool isDiffColors( Card card )
	{
		return Suite < 3 && card.Suite > 2 ||
			Suite > 2 && card.Suite < 3;
	}

	/// <summary>
	/// Returns the container that would receive card, or null. A card from the same column is
	/// refused. If cards are stacked here, the check passes to the first of them, and so on down
	/// the stack. Otherwise this card must be face up, of the other colour and one rank higher; for
	/// example, a 9 here accepts an 8. A rank gap of 12 is also accepted, but a KING onto an ACE is
	/// not.
	/// </summary>
	public override Container testCard( Card card )
	{
		Container res = null;
		if ( this.colNumber != card.colNumber )
		{
			if ( this.cards.Count > 0 )
			{
				res = this.cards.Get( 0 ).testCard( card );
			}
			else if ( this.isOpened && this.isDiffColors( card ) )
			{
				if ( ( this.Value == card.Value + 1 || card.Value - this.Value == 12 ) && ( card.Value != KING || this.Value != ACE ) )
				{
					res = this;
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// Fades through the card's CanvasGroup and returns the tween so callers can chain it.
	/// </summary>
	public Tweener Fade( float fade, float aniTime )
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		return group.DOFade ( fade, aniTime );
	}
	
	public Card AddToContainer( Container container )
	{
		container.TakeCards( this );
		return this;
	}
	
	/// <summary>
	/// Loads cards/&lt;name&gt; from Resources and wraps the whole texture in a sprite pivoted at
	/// its centre.
	/// </summary>
	Sprite loadSprite( string imagename )
	{
		Texture2D spriteTexture = Resources.Load<Texture2D>( CARD_PATH + imagename );
		return Sprite.Create( spriteTexture, new Rect( 0f, 0f, spriteTexture.width, spriteTexture.height ), new Vector2(0.5f, 0.5f)	);
	}
	
	/// <summary>
	/// Caches the child after the first lookup so later calls skip transform.Find.
	/// </summary>
	Transform getFront()
	{
		if ( front == null )
		{
			front = transform.Find( "front" );
		}
		return front;
	}
	
	Transform getBack()
	{
		if ( back == null )
		{
			back = transform.Find( "back" );
		}
		return back;
	}
}
