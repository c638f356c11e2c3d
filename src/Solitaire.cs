/*
 * Runs one seven-column patience table in a Unity scene. It deals or restores 52 cards into the
 * deck, the columns and the foundation cells, turns mouse and touch input into card drags, taps
 * and deck draws, and keeps step, score and time counters. OnGUI only records the pointer phase
 * and position in shared fields, and Update consumes that state once per frame to pick up, move or
 * drop a card. Each drag, tap or auto-complete move goes through TakeCardToFindedContainer, which
 * scores it and pushes a CardState so onUndoClick can reverse it. Layouts are kept as JSON in
 * PlayerPrefs, both as the initial deal for restart and as a position to resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// Enums

enum ClickState {Ended, Moved, Began, None};

// Solitaire

public class Solitaire : MonoBehaviour {

	// Consts
	private const int CARDS_COUNT = 52;
	/// <summary>
	/// Delay in seconds between animated steps when dealing columns, drawing to Deck1 and
	/// auto-completing.
	/// </summary>
	private const float START_NEXT_CARD = 0.05f;
	/// <summary>
	/// PlayerPrefs keys: CurrentState holds the initial layout of the current deal, used by
	/// restart. LastState holds the position to resume, History the undo list, and Score and Timer
	/// the counters saved together with LastState.
	/// </summary>
	private const string PREFS_CURRENT_GAME	= "CurrentState";
	private const string PREFS_LAST_STATE	= "LastState";
	private const string PREFS_HISTORY		= "History";
	private const string PREFS_SCRORES		= "Score";
	private const string PREFS_GAME_TIMER	= "Timer";

	// Properties
    private bool leftMouseDown;
    /// <summary>
    /// Pointer phase written by OnGUI and consumed by Update, which resets it to None after
    /// handling Began or Ended; clickPos is the matching screen position.
    /// </summary>
    private ClickState click;
    private Vector3 clickPos;
    /// <summary>
    /// Card GameObject being dragged right now; null when nothing is held.
    /// </summary>
    private GameObject obj;
    private GameObject canvas;
    private Rect canvasRect;

	private Text txtStepsVal;
	private Text txtScoreVal;
	private Text txtTimeVal;
	private GameObject AutoCompete;
	private DialogBox newGameDialog;
	private GameResultBox resultBox;
	private StatisticsBox statisticsBox;
	private QuitBox quitBox;
	private BottomBox bottomBox;
	private Text txtModeLabel;
	
	/// <summary>
	/// Order must match the zone order built in SaveGameStateToJSON (tops, decks, cells);
	/// RestoreGameFromState also treats index 2 as the column zone.
	/// </summary>
	private string[] zoneNames		= {"top","decks","columns"}; 
	/// <summary>
	/// Offset from the grabbed card's position to the pointer, so the card keeps its grip point
	/// while dragged.
	/// </summary>
	private Vector3 dCenter			= Vector3.zero;

	/// <summary>
	/// True while cards are being dealt; menu save and new-game requests are ignored until a deal
	/// or restore finishes.
	/// </summary>
	private bool isRazdachaBlocked	= true;
	private Container deckContainer;
	private Container deck1Container;
	
	/// <summary>
	/// Drop targets searched by findOverlapedContainers: the foundation and column cells plus
	/// face-up cards that were made able to take another card.
	/// </summary>
	public List<Container> containers;
	/// <summary>
	/// Undo stack; onUndoClick reverses the last entry first.
	/// </summary>
	public List<CardState> history;
	/// <summary>
	/// Queue of hints shown one at a time by StartShowHintsQueue; AddHintToList keeps duplicates
	/// out.
	/// </summary>
	public List<HintItem> hints;
	public List<Container> cells;
	public List<Container> tops;
	public List<Container> decks;

	[SerializeField]
	public List<Sound> sounds;
	
	private IEnumerator coShowHints;
	private IEnumerator coTimer;

	/// <summary>
	/// Gates the game timer; cleared while a new game is set up and set once a deal or restore
	/// completes.
	/// </summary>
	private bool isRunnin = false;
	private bool isStepTap = true;
	private bool isPaused = false;
	private bool isDeckBlocked = false;
	private bool isGameOver = false;
	/// <summary>
	/// True when the current layout came from the remote service; such layouts are not uploaded
	/// again on a win.
	/// </summary>
	private bool isServer = false;

	private Card lastClickCard;
	/// <summary>
	/// Millisecond stamp shared by the Escape debounce in OnGUI and by DetectCardDoubleClick.
	/// </summary>
	private long lastClickMillisecondsTime = 0;
	private Vector2 lastClickCardPos;

	/// <summary>
	/// Initial layout of the current deal, replayed by onRestartGameClick.
	/// </summary>
	private JSONObject currentGame = null;
	private int gameTime = 0;
	private int stepCounter = 0;
	private int scoreCounter = 0;
	/// <summary>
	/// Face-up card count, recomputed after every flip or take.
	/// </summary>
	private int openedCardsCount = 0;

	// Helper functions
	
	private Container GetContainer( string name) {
		// Looks a container up by GameObject path or name; returns null when the object is missing
		// or has no Container component.
		GameObject go = GameObject.Find( name);
		return (!go) ? null : go.GetComponent<Container>();
	}

	/// <summary>
	/// Maps each suit to its partner in the same pair, 1↔2 and 3↔4, so suit 3 gives 4 and suit 1
	/// gives 2. Any other value below 3 yields 1, and any value above 3 yields 3.
	/// </summary>
	private int GetSuitPair( int suit) {
		int p = 0;
		if( suit >= 3) p = (suit == 3) ? 4 : 3;
		else p = (suit == 1) ? 2 : 1;
		return p;
	}

	/// <summary>
	/// Sums GetCardsCount over the column cells; AutoCompleteCards keeps running while this is
	/// above zero. The foreach casts every entry of cells to ColumnCell.
	/// </summary>
	private int GetColumnsCardsCount() {
		int count = 0;
		foreach (ColumnCell column in cells) {
			count += column.GetCardsCount();
		}
		return count;
	}

	#region Save & Restore Methods

	/// <summary>
	/// Serialises the layout as one field per zone name. Each field is an array with one entry per
	/// container, and each entry is a flat array of card states. A "server" field records whether
	/// the layout came from the remote service.
	/// </summary>
	private JSONObject SaveGameStateToJSON() {
		JSONObject json = new JSONObject();
		List<List<Container>> zones = new List<List<Container>>();
		zones.Add( tops);
		zones.Add( decks);
		zones.Add( cells);
		
		int iz = 0;
		foreach( List<Container> zone in zones) {
			
			JSONObject jz = new JSONObject();
			
			foreach( Container container in zone) {
				JSONObject jc = new JSONObject();
				Card card;
				CardsList cardsList = container.cards;
				
				// Each card listed directly in a container is written first, followed by the cards
				// stacked on it, so every parent precedes its children in the array.
				for( int i=0; i < cardsList.Count; i++) {
					card = cardsList.Get(i);
					jc.Add( card.GetCurrentState().toJSON());
					CardsList childCards = card.cards;
					// Walks down the chain of nested cards: each card holds the next one at index 0.
					while( childCards.Count > 0) {
						jc.Add( childCards.Get(0).GetCurrentState().toJSON());
						childCards = childCards.Get(0).cards;
					}
				}
				jz.Add( jc);
			}
			
			json.AddField( zoneNames[iz], jz);
			iz++;
		}
		json.AddField( "server", (isServer) ? 1 : 0);
		return json;
	}

	/// <summary>
	/// Rebuilds cards from JSON written by SaveGameStateToJSON, reusing cards already in the scene
	/// and creating and subscribing only missing ones. Because each chain is stored parent first, a
	/// card whose container is another card finds that card already placed when GetContainer looks
	/// it up by name.
	/// </summary>
	private void RestoreGameFromState( JSONObject state) {
		foreach( string zoneName in zoneNames) {
			JSONObject jz = state.GetField( zoneName);
			for( int j=0; j < jz.list.Count; j++) {
				JSONObject jc = jz.list[j];
				// A null container entry is skipped, leaving that container empty.
				if (!jc.IsNull) {
					for( int k=0; k < jc.list.Count; k++) {
						CardState cardState = new CardState();
						cardState.fromJSON( jc.list[k]);
						
						cardState.card = Card.FindCard( cardState.cardValue);
						if (cardState.card == null) {
							cardState.card = Card.Create( cardState.cardValue);
							cardState.card.OnFlipFinish += new Card.MethodOnFlipFinish( OnCardFlipFinish);
							cardState.card.OnTaked 	  += new Container.MethodOnTaked( onContainerCardTaked);
						}
						
						if( cardState.isOpened) {
							cardState.card.OpenCard( false);
							// Only face-up cards in the column zone become drop targets here.
							if( zoneName == zoneNames[2]) {
								containers.Add( cardState.card);
							}
						} else {
							cardState.card.CloseCard( false);
						}
						
						cardState.CardContainer = GetContainer( cardState.containerName);
						
						cardState.CardContainer.TakeCards( cardState.card, false, false, 0f);
						cardState.card.containerType = cardState.CardContainer.containerType;
						cardState.card.tag = cardState.Tag;
						
						CardsList.AddToCache( cardState.card);
					}
				}
			}
		}
		// The remote-origin flag travels with the layout, so a restored server layout still skips
		// the upload on a win.
		isServer = state.GetField( "server").i == 1;
	}

	/// <summary>
	/// Writes the whole undo stack as a JSON array under the History key; it is read back only when
	/// a saved position is resumed.
	/// </summary>
	private void SaveHistoryToPrefs() {
		JSONObject json = new JSONObject();
		foreach( CardState cardState in history) {
			json.Add( cardState.toJSON());
		}
		PlayerPrefs.SetString( PREFS_HISTORY, json.ToString());
	}

	/// <summary>
	/// Rebuilds the undo stack, linking each state to its live card and its container's transform.
	/// Entries whose value is not above zero become placeholder states with CardValue -1, which
	/// onUndoClick treats as a deck turn. A parse error is logged, and the entries read before it
	/// are kept.
	/// </summary>
	private void RestoreHistoryFromPrefs() {
		history.Clear();
		string str = PlayerPrefs.GetString( PREFS_HISTORY);
		if( str != null) {
			try {
				JSONObject list = new JSONObject( str);
				CardState cardState;
				foreach( JSONObject jo in list.list) {
					cardState = new CardState();
					if( jo.GetField("value").i > 0) {
						cardState.fromJSON( jo);
						cardState.card	= Card.FindCard( cardState.cardValue);
						cardState.Parent = cardState.CardContainer.transform;
						if( cardState.LinkedState != null) {
							cardState.LinkedState.card	= Card.FindCard( cardState.LinkedState.cardValue);
							cardState.LinkedState.Parent = cardState.LinkedState.CardContainer.transform;
						}
					} else {
						cardState.card = new Card();
						cardState.card.CardValue = -1;
					}
					history.Add( cardState);
				}
			} catch( System.Exception e) {
				Debug.Log( e.Message);
			}
		}
	}

	#endregion

	#region Game Preparation & Logic

	/// <summary>
	/// Builds a random 52-card order and stacks it face down on the Deck container. Each of the 13
	/// ranks 2 to 14 gets one random suit from 1–2 and one from 3–4 in list1, and list2 gets their
	/// partner suits from GetSuitPair. Together the two lists hold every suit of every rank exactly
	/// once. Both are shuffled and list2 is appended, giving 26 + 26 cards.
	/// </summary>
	private void RazdatCards() {
		Debug.Log("RazdatCards");
		
        isRazdachaBlocked = true;
		
		Card card;
		int first = 2, last = 13;
		ArrayList list1 = new ArrayList(CARDS_COUNT);
		ArrayList list2 = new ArrayList();
		
		// Generate lists
		int suit_0 = -1, suit_1 = -1;
		for( int i = 0; i < last; i++) {
			suit_0 = Random.Range(1, 3);
			list1.Add( suit_0 * 100 + first + i);
			list2.Add( GetSuitPair( suit_0) * 100 + first + i);
			
			suit_1 = Random.Range( 3, 5);
			list1.Add( suit_1 * 100 + first + i);
			list2.Add( GetSuitPair( suit_1) * 100 + first + i);
		}
		
		ArrayList l1 = RandomizeArrayList( list1);
		list2		= RandomizeArrayList( list2);
		l1.AddRange( list2);
		list2.Clear();
		
		// Parse card range
		int i2 = CARDS_COUNT;
		int i1 = 0;
		int j;
		
		// Subtracting 1 to 7 from 52 in turn gives indices 51, 49, 46, 42, 37, 31 and 24.
		// RazdatByColumns takes 1 + 2 + … + 7 = 28 cards from the deck top, so with the last
		// stacked card on top these are the final, face-up card of each column. Each has a 50%
		// chance of being swapped with a random card from the first 26, which came from list1.
		for( int row=1; row <= 7; row++) {
			i2 -= row;
			if( Random.Range(0,2) == 0) {
				i1 = Random.Range( 0, 26);
				j = (int)l1[ i2];
				l1[ i2] = l1[ i1];
				l1[ i1] = j;
			}
		}
		
		// From here last numbers newly created cards 1 to 52; cards that already exist keep their
		// number. OnCardsStartFinished starts the column deal when card number 52 reports.
		last = 1;

		foreach( int cardValue in l1) {
			
			card = Card.FindCard( cardValue);
			
			if( card == null) {
				card = Card.Create( cardValue);
				card.num = last;
				last++;
			}
			
			card.containerType = -1;
			card.OnStarted	  += new Card.MethodOnStarted( OnCardsStartFinished);
			card.OnFlipFinish += new Card.MethodOnFlipFinish( OnCardFlipFinish);
			card.OnTaked 	  += new Container.MethodOnTaked( onContainerCardTaked);
			
			CardsList.AddToCache( card);
			
			// Each card is taken by the current top card, or by the deck itself when it is empty,
			// so the deck is built as a nested chain.
			Container container = deckContainer.GetTopCard();
			if( container == null) {
				container = deckContainer;
			}
			
			container.TakeCards( card, false, false, 0f);
		}
		
		// A locally generated deal is uploaded when it is won.
		isServer 	= false;
	}

	/// <summary>
	/// Draws a random element, moves it to the new list and repeats until the input is empty; the
	/// input list is emptied as a side effect.
	/// </summary>
	private ArrayList RandomizeArrayList( ArrayList list) {
		Debug.Log("RandomizeArrayList "+ list);
		int card;
		ArrayList randomList = new ArrayList();
		do {
			card = UnityEngine.Random.Range( 0, list.Count);
			randomList.Add( list[ card]);
			list.RemoveAt( card);
		} while( list.Count > 0);
		return randomList;
	}

	/// <summary>
	/// Called as each dealt card finishes its start animation. It marks the card as a deck card
	/// and, once card number 52 reports, starts dealing the columns.
	/// </summary>
	private void OnCardsStartFinished( Card card) {
		Debug.Log("OnCardsStartFinished card.num:"+ card.num);
		card.containerType = ContainerTypes.DECK;
		if( card.num == CARDS_COUNT) {
			StartCoroutine( RazdatByColumns());
		}
	}

	/// <summary>
	/// Deals row r into column r one card at a time, with a START_NEXT_CARD pause. The first card
	/// goes onto the column cell and each next one onto the card just placed. Only the last card of
	/// each row is subscribed to OnMoveFinish, so it is the one turned face up when it lands.
	/// </summary>
	private IEnumerator RazdatByColumns() {
		Debug.Log("RazdatByColumns");
		Card card = null;
		for( int row=1; row <= 7; row++) {
			Container column = GetContainer("Columns/Col" + row);
			for( int i=1; i <= row; i++) {
				card = deckContainer.GetTopCard();
				card.CloseCard();
				column.TakeCards( card);
				column = card;
				yield return new WaitForSeconds( START_NEXT_CARD);
			}
			card.OnMoveFinish += new Card.MethodOnMoveFinish( OnCardMoveFinish);
		}
		// History is emptied after the deal so undo starts from the dealt layout.
		history.Clear();
	}

	/// <summary>
	/// Unsubscribing right away makes this run once per column. The card landing in column 7 ends
	/// the deal; row 7 is the last one dealt.
	/// </summary>
	private void OnCardMoveFinish( Card card) {
		Debug.Log("OnCardMoveFinish card"+ card);
		card.OpenCard();
		card.isAcceptCards = true;
		card.tag = "DRAGGED";
		card.OnMoveFinish -= new Card.MethodOnMoveFinish( OnCardMoveFinish);
		containers.Add( card);
		if( card.colNumber == 7) {
			isRazdachaBlocked = false;
			isRunnin = true;
			onRazdachaFinish();
		}
	}

	/// <summary>
	/// Recounts face-up cards after any flip or take. AutoCompete appears only when all 52 are face
	/// up and Deck1 is empty.
	/// </summary>
	private void OnCardFlipFinish( Card card) {
		openedCardsCount = CalcOpenedCards();
		if( openedCardsCount == CARDS_COUNT && deck1Container.GetCardsCount() == 0) {
			AutoCompete.SetActive( true);
		}
	}

	private void onContainerCardTaked( Card card) {
		OnCardFlipFinish( card);
	}

	/// <summary>
	/// Counts face-up cards by looking up every value suit * 100 + rank, for suits 1–4 and ranks 2
	/// to Container.ACE; for example, suit 3 rank 5 is 305. Values with no card yet are skipped.
	/// </summary>
	private int CalcOpenedCards() {
		int count = 0;
		Card card;
		for( int suit=1; suit <= 4; suit++) {
			for( int value=2; value <= Container.ACE; value++) {
				card = Card.FindCard( suit * 100 + value);
				if( card != null && card.isOpened) count++;
			}
		}
		return count;
	}
	
	private bool RestoreFromCurrentState( string str) {
		bool restored = false;
		// The timer, history and score are loaded only with a restored state. The unblocking below
		// always runs; on false the caller deals a new layout.
		if( str != null) {
			
			// Если есть сохранение состояние игры то возобновляем раскладку
			try {
				JSONObject state = new JSONObject( str);
				RestoreGameFromState( state);
				restored = true;
			} catch( System.Exception e) {
				Debug.Log( e.Message);
			}
			
			// Загружаем состояние раскладки для возможности игры с первоначальным положением карт
			str = PlayerPrefs.GetString( PREFS_CURRENT_GAME);
			try {
				currentGame = new JSONObject( str);
			} catch( System.Exception e) {
				Debug.Log( e.Message);
			}
		}
		
		if( restored) {
			gameTime = PlayerPrefs.GetInt( PREFS_GAME_TIMER, 0);
			RestoreHistoryFromPrefs();
			// The step counter adds the restored move count to the zero set by InitGame.
			UpdateStepCounter( history.Count);
			UpdateScoreCounter( PlayerPrefs.GetInt( PREFS_SCRORES, 0));
			UpdateGameTimer( gameTime);
		}
		isRazdachaBlocked = false;
		isRunnin = true;
		return restored;
	}

	#endregion
	
	#region GUI 

	/// <summary>
	/// Runs several times per frame; it only records input into click and clickPos, and Update acts
	/// on it. The Began and Ended guards keep repeated calls within one frame from writing the same
	/// phase again.
	/// </summary>
	void OnGUI() {
		// Если Escape
		if( Input.GetKeyUp( KeyCode.Escape) && isFastClickDetected() > 0) {
			Debug.Log("Escape detected");
			bool handled = false;
			if( newGameDialog.isVisible && !isGameOver) {
				newGameDialog.hide();
				handled = true;
			}
			if( resultBox.isVisible) {
				onGameResultOverlayClick( null);
				handled = true;
			}
			if( statisticsBox.isVisible) {
				statisticsBox.hide();
				handled = true;
			}
			if( !handled) {
				quitBox.show();
			}
			lastClickMillisecondsTime = isFastClickDetected();
		}
		
		if( Input.GetMouseButtonDown(0) && click != ClickState.Began) {
			leftMouseDown = true;
			click = ClickState.Began;
			clickPos = Input.mousePosition;
			
		} else if( Input.GetMouseButtonUp(0) && click != ClickState.Ended) {
			leftMouseDown = false;
			click = ClickState.Ended;
			clickPos = Input.mousePosition;
		}

		// Event.current is available inside OnGUI, which is why drag detection lives here.
		if( leftMouseDown && Event.current.type == EventType.MouseDrag) {
			click = ClickState.Moved;
			clickPos = Input.mousePosition;
		}

		// With a touch present, its phase and position overwrite the mouse values set above;
		// Stationary and Canceled phases leave click unchanged.
		if( Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			switch( touch.phase) {
			    case TouchPhase.Began:
				    click = ClickState.Began;
				    break;
			    case TouchPhase.Moved:
				    click = ClickState.Moved;
				    break;
			    case TouchPhase.Ended:
				    click = ClickState.Ended;
				    break;
			}
			clickPos = touch.position;
		}
	}
	#endregion

	#region Game events

	/// <summary>
	/// Returns the current time in milliseconds (Ticks / 10000) when more than 100 ms have passed
	/// since lastClickMillisecondsTime, and -1 otherwise. Example: with a stamp of 5000, now 5080
	/// gives -1 and now 5200 gives 5200.
	/// </summary>
	private long isFastClickDetected() {
		long result = -1;
		long now 	= System.DateTime.Now.Ticks / 10000;
		long dt 	= now - lastClickMillisecondsTime;
		if( dt <= 100) {
			result = -1;
		} else {
			result = now;
		}
		return result;
	}

	// инициализация при каждом входе в игру
	private void Start () {
		Debug.Log("Start");
		AdsManager.instance.showBanner( false);
		
		AudioManager.instance.ClearSounds();
		AudioManager.instance.AddSounds( sounds);
		
		// Init Properties
		history	= new List<CardState>();
		hints	= new List<HintItem>();
		
		canvas = GameObject.Find("Canvas");
		canvasRect = canvas.GetComponent<RectTransform>().rect;
		UIUtils.canvas = canvas;

		deckContainer  = GetContainer("Decks/Deck");
		deck1Container = GetContainer("Decks/Deck1");

		AutoCompete    = GameObject.Find("AutoCompete");
		txtStepsVal  = GameObject.Find("txtStepsVal").GetComponent<Text>();
		txtScoreVal  = GameObject.Find("txtScoreVal").GetComponent<Text>();
		txtTimeVal   = GameObject.Find("txtTimeVal").GetComponent<Text>();
		txtModeLabel = GameObject.Find("txtModeLabel").GetComponent<Text>();
		
		// WinSwitch defaults to 1; the same flag decides in onNewGameDialogClick whether a new
		// game first asks the remote service for a layout.
		string translationLabel = (PlayerPrefs.GetInt("WinSwitch", 1) == 1) ? "Победа" : "Случайный";
		
		txtModeLabel.text = Lean.Localization.LeanLocalization.GetTranslationText( translationLabel);
		
		
		newGameDialog = GameObject.Find("NewGameBox").GetComponent<DialogBox>();
		newGameDialog.OnShow += new DialogBox.MethodOnShow( onShowDialog);
		newGameDialog.OnOvelayClick += new DialogBox.MethodOnOvelayClick( onOverlayClick);
		newGameDialog.hide( 0f);
		newGameDialog.showContinueMsg( true);
		
		resultBox = GameObject.Find("GameResultBox").GetComponent<GameResultBox>();
		resultBox.OnShow += new DialogBox.MethodOnShow( onShowGameResultBox);
		resultBox.OnOvelayClick += new DialogBox.MethodOnOvelayClick( onGameResultOverlayClick);
		resultBox.hide( 0f);
		
		statisticsBox = GameObject.Find("StatisticsBox").GetComponent<StatisticsBox>();
		statisticsBox.OnShow += new DialogBox.MethodOnShow( onShowStatisticsBox);
		statisticsBox.hide( 0f);
		
		quitBox = GameObject.Find("QuitBox").GetComponent<QuitBox>();
		quitBox.OnShow += new DialogBox.MethodOnShow( onShowDialog);
		quitBox.hide( 0f);
		
		bottomBox = GameObject.Find("BottomBox").GetComponent<BottomBox>();
		bottomBox.OnShow += new BottomBox.MethodOnShow( onShowBottomBox);
		
		// decks must be set before InitGame and any save or restore, since SaveGameStateToJSON
		// writes it as the second zone.
		decks = new List<Container>(){deckContainer, deck1Container};
		CardsList.ClearCache();
		InitGame();
		
		// Resume uses the LastState key written by onMenuClick; if it is absent or fails to parse,
		// a fresh random deal starts.
		string str = PlayerPrefs.GetString( PREFS_LAST_STATE);

		if( !RestoreFromCurrentState( str)) {
			// Если нет состояния игры, то это первый запуск - грузим рандомную раскладку
			RazdatCards();
		}

		// StepSwitch enables tap-to-move in Update; it defaults to on.
		isStepTap = PlayerPrefs.GetInt( "StepSwitch", 1) == 1;
		
		// Запускаем таймер игры
		coTimer = GameTimer();
		StartCoroutine( coTimer);
	}

	// инициализация перед раздачей карт
	private void InitGame() {
		Debug.Log("InitGame");
		// Resets counters and containers before a deal or restore. The tops and cells lists grow
		// only until they match the scene's child count, so later calls clear those cells without
		// subscribing their events twice, while containers is rebuilt each time.
		gameTime = 0;
		AutoCompete.SetActive( false);
		history.Clear();
		containers.Clear();
		deckContainer.cards.Clear();
		deck1Container.cards.Clear();
		
		// Init top containers
		Container container;
		Transform gos = GameObject.Find("Top").transform;
		for( int i=0; i < gos.childCount; i++) {
			container = gos.GetChild(i).GetComponent<Container>();
			container.cards.Clear();
			if( tops.Count < gos.childCount) {
				tops.Add( container);
				container.OnTaked += new Container.MethodOnTaked( onContainerCardTaked);
				((TopCell) container).OnTakeCards += new TopCell.MethodOnTakeCards( onTopCellCardTake);
			}
		}
		containers.AddRange( tops);
		
		gos = GameObject.Find("Columns").transform;
		for( int i=0; i < gos.childCount; i++) {
			container = gos.GetChild(i).GetComponent<Container>();
			container.cards.Clear();
			if( cells.Count < gos.childCount) {
				cells.Add( container);
				container.OnTaked += new Container.MethodOnTaked( onContainerCardTaked);
			}
		}
		containers.AddRange( cells);
		
		isRazdachaBlocked = true;
		isDeckBlocked	  = false;
		isGameOver		  = false;
		
		UpdateStepCounter( 0, true);
		UpdateScoreCounter( 0, true);
	}
	
	// отладочная раздача карт
	private void FakeRazdatCards() {
		// Places four fixed cards: one face-down card in the deck, a face-up chain of two on Deck1
		// and one face-up card in the first column.
		Debug.Log("FakeRazdatCards");

		Card.Create( 203).AddToContainer( deckContainer);
		Card c = Card.Create( 103).SetTag("DRAGGED").OpenCard().AddToContainer( deck1Container);
		Card.Create( 407).SetTag("DRAGGED").OpenCard().AddToContainer( c);
		Card.Create( 304).SetTag("DRAGGED").OpenCard().AddToContainer( cells[0]);
		
	}

	// каждый кадр
	private void Update() {
		// Pointer position in canvas space, used for the drag bounds check and the tap distance
		// test.
		Vector3 pos = canvas.GetComponent<Canvas>().WorldToCanvas( Camera.main.ScreenToWorldPoint( clickPos));
		
		if( !isPaused && !isGameOver) {
			switch (click) {
			    case ClickState.Began:
					
				    PointerEventData pointerData = new PointerEventData( EventSystem.current );
				    pointerData.position = clickPos;
				
				    List<RaycastResult> hits = new List<RaycastResult>();
				    EventSystem.current.RaycastAll( pointerData, hits );
				
				    // Hits are checked in raycast order. The first DRAGGED card ends the loop
				    // whether or not it is grabbed, while deck and free-space hits before it are
				    // still acted on.
				    foreach( RaycastResult rcr in hits) {
						// Нажатие по карте
						if ( obj == null && rcr.gameObject.tag.Equals("DRAGGED")) {
						
							obj = rcr.gameObject;
							Card dragCard = obj.GetComponent<Card>();
							
							// A busy card is not picked up. Otherwise its state is saved for Undo
							// and it is moved under the canvas so it can travel over every
							// container. onUndoMoveFinish is attached so a rejected drop returns
							// the card under its old parent.
							if( !dragCard.isBusy) {
								dCenter = clickPos - obj.transform.position;
								dragCard.SetPrevState();
								dragCard.transform.SetParent( canvas.transform);
								dragCard.OnMoveFinish += new Card.MethodOnMoveFinish( onUndoMoveFinish);
								StopHints();
								lastClickCardPos = pos;
							} else {
								obj = null;
							}
							break;
						}

						// Нажатие по колоде
						if( rcr.gameObject.name == "Deck" && !isDeckBlocked) {
							onDeckClick();
						}

						// Нажатие по свободному месту
						if( rcr.gameObject.name == "FreeSpace") {
							Debug.Log("FreeSpace");
							if( bottomBox.Visible) AdsManager.instance.showBanner( false);
							bottomBox.toggle();
						}
					}
						
					click = ClickState.None;
				    break;

			    case ClickState.Moved: // Перемещение карты по экрану если карта ухватилась за мышку
				    if( obj != null) {
					    // The card follows the pointer only while its scaled rect, placed at the
					    // pointer, lies fully inside the canvas; otherwise it stays at its last
					    // position.
					    Rect r = obj.GetComponent<Image>().rectTransform.rect;
					    Vector2 s = obj.transform.localScale;
					    Vector2 v1 = new Vector2(pos.x + r.xMin * s.x, pos.y + r.yMin * s.y);
						Vector2 v2 = new Vector2(pos.x + r.xMax * s.x, pos.y + r.yMax * s.y);
						
						if( canvasRect.Contains( v1) && canvasRect.Contains( v2)) {
							obj.transform.position = clickPos - dCenter;
						}
				    }
				    break;
				
			    case ClickState.Ended:
					
				    if( obj != null) {
					    Card card = obj.GetComponent<Card>();
					    List<HintItem> hints;
					
					    // When StepSwitch is on, a release within 5 canvas units of the press
					    // counts as a tap. The card goes to the first hint target, or shakes and
					    // returns if there is none. Any other release is treated as a drop.
					    if( Vector2.Distance( lastClickCardPos, pos) < 5f && isStepTap) {
						    
						    hints = FindCardHints( card);
						    Debug.Log("FOUND HINTS "+ hints.Count);
						    if( hints.Count > 0) {
								if( hints[0].GetTarget is ColumnCell) {
									// Moving the target column to the end of its siblings draws
									// it, and the incoming card, above the other columns.
									hints[0].GetTarget.transform.SetAsLastSibling();
								}
								TakeCardToFindedContainer( card, hints[0].GetTarget);
						    } else {
							    AudioManager.instance.PlaySound("sfx_shake");
							    card.Undo(false);
							    card.Trepihanie();
						    }
					    } else {
						    findOverlapedContainers( card);
					    }
				    }
				    obj = null;
				    click = ClickState.None;
				    break;
			}
		}
	}
	
	/// <summary>
	/// A click on the same card as the previous click counts as a double click when the gap is over
	/// 100 ms and under 1500 ms; either way the stored card and time are cleared. A click on
	/// another card just stores that card and time. Example: clicks at 1000 and 1600 ms give dt 600
	/// and true.
	/// </summary>
	private bool DetectCardDoubleClick( Card card) {
		Debug.Log("DetectCardDoubleClick "+ card);
		bool doubleClick = false;
		long now = System.DateTime.Now.Ticks / 10000;
		long dt = now - lastClickMillisecondsTime;
		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!! "+ dt);
		if( lastClickCard == card) {
			if( dt > 100 && dt < 1500) {
				doubleClick = true;
			}
			lastClickCard = null;
			lastClickMillisecondsTime = 0;
		} else {
			lastClickCard = card;
			lastClickMillisecondsTime = now;
		}
		return doubleClick;
	}

	/// <summary>
	/// Picks the container with the smallest positive DistanceFor, skipping the card itself and
	/// containers in the card's own column. For a card 120 units wide the acceptance limit below is
	/// 100.
	/// </summary>
	private void findOverlapedContainers( Card card) {
		Debug.Log("findOverlapedContainers "+ card);
		Container cont = null;
		float distMin = -1f;
		float dist = 0f;
		foreach (Container container in containers) {
			if (card != container && card.colNumber != container.colNumber)
			{
				dist = card.DistanceFor(container);
				if (dist > 0f) {
					if (distMin > dist || distMin < 0f) {
						distMin = dist;
						cont = container;
					}
				}
			}
		}
		
		// The drop only counts when an overlapping container was found and the nearest is closer
		// than 5/6 of the card width. testCard may still reject the move, which sends the card back.
		if( cont != null && distMin < card.rect.width * 5 / 6) {
			cont = cont.testCard( card);
			if( cont != null) {
				Debug.Log("Nearest "+ cont.name +" dist: "+ distMin +" col:"+ cont.colNumber);
				
				TakeCardToFindedContainer( card, cont);
			} else {
				card.Undo();
			}
		} else {
			card.Undo();
		}
	}
	
	/// <summary>
	/// Applies an accepted move: it scores it, records one history entry and hands the card to the
	/// target. The undo subscription is removed because the card will not go back.
	/// </summary>
	private void TakeCardToFindedContainer( Card card, Container container) {
		Debug.Log("TakeCardToFindedContainer "+ card +" "+ container.name);
		card.OnMoveFinish -= new Card.MethodOnMoveFinish( onUndoMoveFinish);
		
		// Выполнение перетаскивания по найденному контейнеру
		Container parentContainer = card.GetContainer();
		int scoring = 0;
		// When the card sat on another card, that card is now exposed. It is opened, made
		// draggable and linked to this move's state, so one undo restores both. It scores 5 only
		// if it was face down.
		if( parentContainer is Card) {
			
			scoring = 5;
			// Перевернута карта в колонке
			Card parentCard = (Card) parentContainer;
			parentCard.SetPrevState( parentCard.isOpened ? 0 : scoring);
			parentCard.gameObject.tag = "DRAGGED";
			if( !parentCard.isOpened) UpdateScoreCounter( scoring);
			parentCard.OpenCard();
			if( parentCard.containerType != ContainerTypes.DECK) containers.Add( parentCard);
			card.PrevState.LinkedState = parentCard.PrevState;
		}

		scoring = 0;
		// запись в хистори для правильного удаления открываемой карты
		int ct = container.containerType;
		// Scoring by source and target: deck to column +5, deck or column to top +10, and top to
		// column −15. The penalty is capped at the current score, so a score of 9 gives −9. The
		// amount is stored in the history clone so undo can subtract it.
		if( card.containerType == ContainerTypes.DECK && ct == ContainerTypes.COLUMN) {
			scoring = 5;
			UpdateScoreCounter( scoring);
		} 
		if( card.containerType == ContainerTypes.DECK || card.containerType == ContainerTypes.COLUMN) {
			if( ct == ContainerTypes.TOP) {
				scoring = 10;
				UpdateScoreCounter(scoring);
			}
		}
		if( card.containerType == ContainerTypes.TOP && ct == ContainerTypes.COLUMN) {
			scoring = (scoreCounter < 15) ? -scoreCounter : -15;
			UpdateScoreCounter( scoring);
		} 
		history.Add( card.PrevState.Clone( scoring));
		
		// containerType is still the card's source here: a card that comes from a column is not
		// added again as a drop target, and a card from anywhere else becomes one.
		if( card.containerType != ContainerTypes.COLUMN) containers.Add( card);
		UpdateStepCounter( 1);
		container.TakeCards( card);
	}

	/// <summary>
	/// Draws one deck card to Deck1. It records the card's state for undo, opens it, waits
	/// START_NEXT_CARD, stacks it on Deck1's top and makes it draggable. The deck stays blocked 0.2
	/// s more, so the next draw waits for this one.
	/// </summary>
	private IEnumerator moveCardToDeck1( Card card) {
		Debug.Log("moveCardToDeck1 "+ card);
		card.SetPrevState();
		history.Add( card.PrevState.Clone());
		card.OpenCard();
		yield return new WaitForSeconds( START_NEXT_CARD);

		Container container = deck1Container.GetTopCard();
		if( container == null) container = deck1Container;

		container.TakeCards( card);
		card.gameObject.tag = "DRAGGED";
		yield return new WaitForSeconds( 0.2f);
		
		isDeckBlocked = false;
	}

	/// <summary>
	/// Returns every Deck1 card face down to the deck, top first. Taking from one top and stacking
	/// on the other reverses the order, so the first card drawn is on top again. Only the first
	/// TakeCards call gets force set to true.
	/// </summary>
	private void BackCardsFromDeck1() {
		Debug.Log("BackCardsFromDeck1");
		bool force = true;
		Card card = null;
		while( deck1Container.cards.Count > 0) {
			card = deck1Container.GetTopCard();
			card.CloseCard();
			Container container = deckContainer.GetTopCard();
			if( container == null) container = deckContainer;
			container.TakeCards( card, true, force, 0.3f);
			card.gameObject.tag = "Untagged";
			force = false;
		}
	}
	
	/// <summary>
	/// Reverse of BackCardsFromDeck1, used to undo a deck turn: every deck card goes face up back
	/// to Deck1.
	/// </summary>
	private void BackCardsFromDeck() {
		Debug.Log("BackCardsFromDeck");
		bool force = true;
		Card card = null;
		while( deckContainer.cards.Count > 0) {
			card = deckContainer.GetTopCard();
			card.OpenCard();
			Container container = deck1Container.GetTopCard();
			if( container == null) container = deck1Container;
			container.TakeCards( card, true, force, 0.3f);
			card.gameObject.tag = "DRAGGED";
			force = false;
		}
	}

	/// <summary>
	/// Runs once after an Undo move ends and puts the card back under its previous parent, since
	/// dragging moved it under the canvas.
	/// </summary>
	private void onUndoMoveFinish( Card card) {
		Debug.Log("onUndoMoveFinish "+ card);
		card.OnMoveFinish -= new Card.MethodOnMoveFinish( onUndoMoveFinish);
		card.UndoParent();
	}
	#endregion

	#region Hints methods

	/// <summary>
	/// Stops the running hint sequence and empties the queue; called when a card is grabbed and
	/// before new hints are built.
	/// </summary>
	private void StopHints() {
		Debug.Log("StopHints");
		if( coShowHints != null) {
			StopCoroutine( coShowHints);
		}
		hints.Clear();
	}

	/// <summary>
	/// Collects face-up cards by walking each column from its cell through the chain of first
	/// children, then adds Deck1's top card if there is one.
	/// </summary>
	private CardsList getAllOpenendCards() {
		Debug.Log("getAllOpenendCards");
		CardsList list = new CardsList();
		Card card;
		
		// Сначала добавляем карты из колонок
		foreach( Container cell in cells) {
			Container container = cell;
			while( container.cards.Count > 0) {
				card = container.cards.Get(0);
				if( card.isOpened) {
					list.Add( card);
				}
				container = card;
			}
		}
		
		// Потом карту с деки1 если она есть
		card = deck1Container.GetTopCard();
		if( card != null) {
			list.Add( card);
		}
		
		return list;
	}
	
	/// <summary>
	/// Lists moves for one card: onto a column top of the other colour and one rank higher, a king
	/// onto an empty column, onto a foundation top of the same suit one rank lower, or an ace onto
	/// an empty foundation. The gap of 12 wraps ranks 2 to 14: a 14 goes on a 2 in a column and a 2
	/// on a 14 in a foundation, while a king on an ace is excluded.
	/// </summary>
	private List<HintItem> FindCardHints( Card card) {
		Debug.Log("FindCardHints "+ card);
		List<HintItem> list = new List<HintItem>();
		
		// Поиск возможных перемещений карты для подсказок
		// Сначала ищем возможное перемещение по колонкам
		Debug.Log("FIND FOR COLUMNS");
		foreach( Container cell in cells) {
			Card topCard = cell.GetTopCard();
			Debug.Log("cell "+ cell +" card "+ topCard);
			if( topCard != null) {
				if( card.GetContainer() != topCard && card.isBlackAndRed( topCard)) {
					// Проверка карт разных цветов и на разнице в одно значение
					if( card.Value == (topCard.Value - 1) || (card.Value - topCard.Value) == 12) {
						Container c = card.GetContainer();
						// This skips moving a face-up card between two open cards of the same
						// rank, which would bring no progress. Moves from the deck, or
						// from a closed card, are still allowed.
						if( !(c is Card) || card.containerType == ContainerTypes.DECK || !((Card) c).isOpened || ((Card) c).Value != topCard.Value) {
							if( card.Value != Container.KING || topCard.Value != Container.ACE) {
								Debug.Log("FOUND "+ card +" -> "+ topCard);
								HintItem hi = new HintItem( card, topCard);
								list.Add( hi);
							}
						}
					}
				}
			} else {
				// An empty column is offered only to a king that does not already sit directly on
				// a column cell.
				if( card.Value == Container.KING && !(card.GetContainer() is ColumnCell)) {
					Debug.Log("FOUND "+ card +" -> "+ cell);
					HintItem hi = new HintItem( card, cell);
					list.Add( hi);
				}
			}
		}
		
		Debug.Log("FIND FOR TOP");
		bool emptyTopHintAdded = false;
		foreach( Container top in tops) {
			Card topCard = top.GetTopCard();
			Debug.Log("top "+ top +" card "+ topCard);

			if( topCard != null) {
				// Only a card with nothing stacked on it can go to a foundation.
				if( card.Suite == topCard.Suite && card.cards.Count == 0) {
					// Проверка карт одинаковой масти
					if( card.Value == topCard.Value + 1 || topCard.Value - card.Value == 12) {
						Debug.Log("FOUND "+ card +" => "+ top);
						HintItem hi = new HintItem( card, top);
						list.Add( hi);
					}
				}
			} else {
				// Only the first empty foundation is offered, and it goes to the front so taps and
				// auto-complete, which use hints[0], prefer it.
				if( card.Value == Container.ACE && !emptyTopHintAdded) {
					Debug.Log("FOUND "+ card +" -> "+ top);
					HintItem hi = new HintItem( card, top);
					list.Insert( 0, hi);
					emptyTopHintAdded = true;
				}
			}
		}
		
		Debug.Log("END FindCardHints count="+ list.Count);
		return list;
	}

	/// <summary>
	/// Builds the shared hints queue from every face-up card, then adds a Deck1 king to each empty
	/// column. Only if nothing was found does it add a draw from the deck or a turn of Deck1. The
	/// queue is then shown one hint every 1.3 s.
	/// </summary>
	private void ShowHints() {
		Debug.Log("ShowHints");
		StopHints();
		
		CardsList cl = getAllOpenendCards();
		List<HintItem> list = new List<HintItem>();
		Card card;
		
		// Ищем все возможные перемещения карт
		foreach( int cardValue in cl) {
			card = CardsList.GetByValue( cardValue);
			list = FindCardHints( card);
			AddHintsToList(list);
		}
		
		// Проверка возможных перемещений из колоды1 на колонку
		if( deck1Container.cards.Count > 0 && deck1Container.GetTopCard().Value == Container.KING) {
			Card c = deck1Container.GetTopCard();
			foreach( Container cell in cells) {
				if( cell.cards.Count == 0) {
					
					HintItem hi = new HintItem( c, cell);
					AddHintToList( hi);
				}
			}
		}
		
		// Если подсказок не найдено то ищем перемещение для прокрутки колод
		if(hints.Count == 0) {
			if( deckContainer.cards.Count > 0) {
				
				HintItem hi = new HintItem( deckContainer.cards.Get( deckContainer.cards.Count - 1), deck1Container);
				AddHintToList( hi);
				
			} else if( deck1Container.cards.Count > 0) {
				
				HintItem hi = new HintItem( deck1Container.cards.Get(0), deckContainer);
				AddHintToList( hi);
			}
		}
		
		
		// The coroutine receives the hints field itself and removes entries as it shows them, so
		// StopHints clearing the field also empties its queue.
		coShowHints = StartShowHintsQueue( 1.3f, hints);
		StartCoroutine( coShowHints);
	}
	
	private void AddHintsToList( List<HintItem> hintsList) {
		Debug.Log("AddHintsToList "+ hintsList);
		foreach( HintItem hi in hintsList) {
			AddHintToList( hi);
		}
	}
	
	/// <summary>
	/// Skips a hint whose IdName is already queued. For an ace, a hint is also skipped when the
	/// first ten characters of its IdName match a queued one.
	/// </summary>
	private void AddHintToList( HintItem hi) {
		Debug.Log("AddHintToList "+ hi);
		bool added = true;
		foreach( HintItem item in hints) {
			// Проверяем IdName
			if( hi.IdName == item.IdName) {
				added = false;
				break;
			}
			// для "top" проверяем Value
			if( hi.GetCard.Value == Container.ACE && (hi.IdName.Substring(0,10) == item.IdName.Substring(0,10))) {
				added = false;
				break;
			}
		}
		if( added) hints.Add( hi);
	}
	
	private IEnumerator StartShowHintsQueue( float delay, List<HintItem> hints) {
		Debug.Log("StartShowHintsQueue "+ hints);
		while( hints.Count > 0) {
			HintItem hi = hints[0];
			hi.show();
			hints.RemoveAt(0);
			yield return new WaitForSeconds( delay);
		}
	}
	#endregion

	/// <summary>
	/// Lets other components push a state onto the undo stack for onUndoClick to reverse.
	/// </summary>
	public void AddCardStateToHistory( CardState cardState) {
		Debug.Log("AddCardStateToHistory "+ cardState);
		history.Add( cardState);
	}

	#region Helper functions
	
	/// <summary>
	/// Returns all 52 cards, creating any that are missing, to a detached, face-down, untagged
	/// state with no column.
	/// </summary>
	private void ResetCards() {
		Debug.Log("ResetCards");
		Card card;
		int pos = 0;
		for( int suit=1; suit <= 4; suit++) {
			for( int value=2; value <= Container.ACE; value++) {
				pos = (suit * 100) + value;
				card = Card.FindCard( pos);
				if( card == null) card = Card.Create( pos);
				
				card.cards.Clear();
				card.SetContainer( null);
				card.containerType = -1;
				card.colNumber = 0;
				
				card.CloseCard( false);
				card.gameObject.tag = "Untagged";
			}
		}
	}
	
	private void UpdateStepCounter( int value) {
		Debug.Log("UpdateStepCounter "+ value);
		UpdateStepCounter( value, false);
	}
	
	/// <summary>
	/// With replaceCounter the value becomes the count; otherwise it is added, so undo's -1 lowers
	/// it.
	/// </summary>
	private void UpdateStepCounter( int value, bool replaceCounter) {
		Debug.Log("UpdateStepCounter "+ value +" "+ replaceCounter);
		if( replaceCounter) {
			stepCounter = value;
		} else {
			stepCounter += value;
		}
		txtStepsVal.text = stepCounter.ToString();
	}
	
	private void UpdateScoreCounter( int value) {
		UpdateScoreCounter( value, false);
	}
	
	
	/// <summary>
	/// The score never goes below zero: at 3, adding -5 shows 0.
	/// </summary>
	private void UpdateScoreCounter( int value, bool replaceCounter) {
		Debug.Log("UpdateScoreCounter "+ value +" "+ replaceCounter);
		if( replaceCounter) {
			scoreCounter = value;
		} else {
			scoreCounter += value;
		}
		if( scoreCounter < 0) scoreCounter = 0;
		txtScoreVal.text = scoreCounter.ToString();
	}
	
	private void UpdateGameTimer( int gameTime) {
		txtTimeVal.text = GameTimeToString( gameTime);
	}
	
	private string GameTimeToString( int timestamp) {
		int seconds = timestamp % 60;
		int minutes = (timestamp / 60) % 60;
		int hours	= (timestamp / 3600) % 24;
		
		// Times under one hour show as mm:ss, and longer ones as hh:mm:ss. Example:
		// 3725 s gives 01:02:05, and hours wrap after 24.
		return (timestamp < 3600) ? string.Format("{0:d2}:{1:d2}", minutes, seconds) : string.Format("{0:d2}:{1:d2}:{2:d2}", hours, minutes, seconds);
	}
	#endregion
	
	#region Timer methods

	/// <summary>
	/// Runs at most 100 passes while any column holds cards. Each pass moves every column's last
	/// card to its first hint, pausing START_NEXT_CARD after each move. SetPrevState comes first
	/// because TakeCardToFindedContainer clones PrevState into history.
	/// </summary>
	private IEnumerator AutoCompleteCards() {
		for( int j=0; j < 100 && (GetColumnsCardsCount() > 0); j++) {
			foreach( ColumnCell cell in cells) {
				Card card = cell.GetTopCard();
				if( card != null) {
					List<HintItem> hints = FindCardHints( card);
					if( hints.Count > 0) {
						card.SetPrevState();
						TakeCardToFindedContainer( card, hints[0].GetTarget);
						yield return new WaitForSeconds( START_NEXT_CARD);
					}
				}
			}
		}
	}

	/// <summary>
	/// Ticks once a second while a game runs and is not won; the label shows the count before it is
	/// incremented.
	/// </summary>
	private IEnumerator GameTimer() {
		Debug.Log("GameTimer gameTime:"+ gameTime);
		while( true) {
			yield return new WaitForSeconds(1f);
			if( isRunnin && !isGameOver) {
				UpdateGameTimer( gameTime);
				gameTime++;
			}
		}
	}
	
	/// <summary>
	/// Called on a win. A stored 0 means no best yet, so the first win always sets the minimum time
	/// and steps; the record keeps the highest score.
	/// </summary>
	private void SaveGameStatistics() {
		Debug.Log("SaveGameStatistics gameTime:"+ gameTime);
		// increment win games count
		int wgc = PlayerPrefs.GetInt("winGamesCount");
		PlayerPrefs.SetInt( "winGamesCount", wgc + 1);
		
		int min_time = PlayerPrefs.GetInt("minGameTime");
		if( min_time == 0 || min_time > gameTime) {
			PlayerPrefs.SetInt( "minGameTime", gameTime);
		}
		
		int min_steps = PlayerPrefs.GetInt("minGameSteps");
		if( min_steps == 0 || min_steps > stepCounter) {
			PlayerPrefs.SetInt( "minGameSteps", stepCounter);
		}
		
		int gr = PlayerPrefs.GetInt("gameRecord");
		if( gr < scoreCounter) {
			PlayerPrefs.SetInt( "gameRecord", scoreCounter);
		}
	}
	#endregion

	#region Event handlers

	/// <summary>
	/// Stores the finished deal as the initial layout for restart and counts one more started game.
	/// </summary>
	private void onRazdachaFinish() {
		Debug.Log("onRazdachaFinish");
		currentGame = SaveGameStateToJSON();

		PlayerPrefs.SetString( PREFS_CURRENT_GAME, currentGame.ToString());
		AutoCompete.SetActive( false);
		
		// increment total games count
		int tgc = PlayerPrefs.GetInt("totalGamesCount");
		PlayerPrefs.SetInt( "totalGamesCount", tgc + 1);
	}

	/// <summary>
	/// Called whenever a foundation cell takes a card; when the cells together hold all 52, the
	/// game is won. Deleting LastState keeps the next scene load from resuming a finished game.
	/// </summary>
	private void onTopCellCardTake( Card card) {
		Debug.Log("onTopCellCardTake "+ card +" gameTime:"+ gameTime);
		int count = 0;
		foreach( TopCell cell in tops) {
			count += cell.cards.Count;
		}
		
		Debug.Log("TOP CARDS COUNT "+ count);
		if( count == CARDS_COUNT) {
			isGameOver = true;
			
			int gr = PlayerPrefs.GetInt("gameRecord");
			
			JSONObject data = new JSONObject();
			data.AddField("steps", stepCounter.ToString());
			data.AddField("time", GameTimeToString( gameTime));
			data.AddField("score", scoreCounter.ToString());
			data.AddField("record", gr.ToString());
			resultBox.setDataValues( data);
			resultBox.show();
			AutoCompete.SetActive(false);
			
			// Обновляем статистику игры
			SaveGameStatistics();
			PlayerPrefs.DeleteKey( PREFS_LAST_STATE); // Уничтожаем сохраненную игру
			
			if( !isServer) {
				RemoteAPI.instance.sendRasklad( currentGame);
			}
		}
	}

	/// <summary>
	/// Pauses input handling in Update while the dialog is visible.
	/// </summary>
	private void onShowDialog( DialogBox dialogBox) {
		Debug.Log("onShowDialog "+ dialogBox.isVisible);
		isPaused = dialogBox.isVisible;
	}
	
	/// <summary>
	/// After a win, the new-game dialog cannot be dismissed by its overlay.
	/// </summary>
	private void onOverlayClick( DialogBox dialogBox) {
		if( !isGameOver) {
			dialogBox.hide();
		}
	}
	
	private void onGameResultOverlayClick( DialogBox dialogBox) {
		if( isGameOver) {
			onGameResultCloseClick();
		}
	}

	private void onShowGameResultBox( DialogBox dialogBox) {
		Debug.Log("onShowGameResultBox "+ dialogBox.isVisible);
		// Если уже показано игру закончили надо завести новую
		onShowDialog( dialogBox);
		if( !dialogBox.isVisible && isGameOver) {
			onNewGameClick();
		}
	}

	/// <summary>
	/// Statistics use the same handling, so closing them after a win also leads to the new-game
	/// dialog.
	/// </summary>
	private void onShowStatisticsBox( DialogBox dialogBox) {
		Debug.Log("onShowStatisticsBox "+ dialogBox.isVisible);
		onShowGameResultBox( dialogBox);
	}

	/// <summary>
	/// The banner shows while the bottom box is hidden.
	/// </summary>
	private void onShowBottomBox( BottomBox bottomBox) {
		Debug.Log("onShowBottomBox");
		AdsManager.instance.showBanner( !bottomBox.Visible);
	}
	#endregion

	#region Buttons methods

	/// <summary>
	/// Draws one card when the deck has cards and its top card is not busy. With the deck empty,
	/// Deck1 is turned back and a placeholder state from SetDeckUndo marks the turn in history for
	/// onUndoClick.
	/// </summary>
	public void onDeckClick() {
		Debug.Log("onDeckClick");
		if( deckContainer.cards.Count > 0) {
			Card card = deckContainer.GetTopCard();
			if (!card.isBusy) {
				isDeckBlocked = true;
				StartCoroutine(moveCardToDeck1(card));
				UpdateStepCounter(1);
			}
		} else if( deck1Container.cards.Count > 0) {
			CardState cs = new CardState();
			history.Add( cs.SetDeckUndo());
			BackCardsFromDeck1();
			UpdateStepCounter( 1);
			isDeckBlocked = false;
		}
	}
	
	/// <summary>
	/// Outside a deal, saves the layout, undo list, score and time under the resume keys, then
	/// fades to the Main scene.
	/// </summary>
	public void onMenuClick() {
		Debug.Log("onMenuClick");
		AudioManager.instance.PlaySound("sfx_button");
		
		if( !isRazdachaBlocked) {
			
			JSONObject json = SaveGameStateToJSON();
			PlayerPrefs.SetString( PREFS_LAST_STATE, json.ToString());
			SaveHistoryToPrefs();
			PlayerPrefs.SetInt( PREFS_SCRORES, scoreCounter);
			PlayerPrefs.SetInt( PREFS_GAME_TIMER, gameTime);
			
			Initiate.Fade( "Main", Color.black, 10f);
		}
	}

	public void onNewGameClick() {
		Debug.Log("onNewGameClick");
		if( !isRazdachaBlocked) {
			AudioManager.instance.PlaySound("sfx_button");
			newGameDialog.show();
		}
	}
	/// <summary>
	/// With WinSwitch on, first asks the remote service for a layout; when that returns null, a
	/// local deal runs and the column deal is started directly.
	/// </summary>
	public void onNewGameDialogClick() {
		Debug.Log("onNewGameDialogClick");
		AudioManager.instance.PlaySound("sfx_button");
		
		AdsManager.instance.showInterstitialForScene("game");
		isRunnin = false;
		newGameDialog.hide();
		UpdateGameTimer( 0);
		ResetCards();
		InitGame();
		
		string str = (PlayerPrefs.GetInt( "WinSwitch", 1) == 1) ? RemoteAPI.instance.loadRandomRasklad() : null;
		if( str != null) {
			RestoreGameFromState( new JSONObject( str));
			isRazdachaBlocked = false;
			isRunnin = true;
			onRazdachaFinish();
		} else {
			RazdatCards();
			StartCoroutine( RazdatByColumns());
		}
	}

	public void onHintClick() {
		Debug.Log("onHintClick");
		AudioManager.instance.PlaySound("sfx_button");
		ShowHints();
	}
	
	/// <summary>
	/// Reverses the last history entry. A card returning to the deck leaves the drop targets, and
	/// the entry's score is subtracted. A linked state restores the card the move exposed, removing
	/// it from the drop targets if it was face down and subtracting its 5 points.
	/// </summary>
	public void onUndoClick() {
		Debug.Log("onUndoClick");
		if( history.Count > 0) {
			AudioManager.instance.PlaySound("sfx_button");
			CardState cs = history[history.Count-1];
			
			Debug.Log("Card "+ cs.card +" isOpened:"+ cs.isOpened +" CardContainer:"+ cs.CardContainer);
			if( cs.card.Value == -1) {
				// Если карта = -1 то значит это отмена переворота колоды
				BackCardsFromDeck();
			} else {
				if( cs.CardContainer.containerType == ContainerTypes.DECK) containers.Remove( cs.card);
				cs.card.ApplyState( cs);
				UpdateScoreCounter( -cs.score);
				
				if( cs.LinkedState != null) {
					if( !cs.LinkedState.isOpened) containers.Remove( cs.LinkedState.card);
					UpdateScoreCounter( -cs.LinkedState.score);
					cs.LinkedState.card.ApplyState( cs.LinkedState);
					history.Remove( cs.LinkedState);
				}
			}
			
			history.Remove( cs);
			UpdateStepCounter( -1);
		}
	}

	public void onAutoCompeteClick() {
		Debug.Log("onAutoCompeteClick");
		AudioManager.instance.PlaySound("sfx_button");
		StartCoroutine( AutoCompleteCards());
		AutoCompete.SetActive( false);
	}
	
	/// <summary>
	/// Replays currentGame, the initial layout of this deal, after InitGame resets counters and
	/// history.
	/// </summary>
	public void onRestartGameClick() {
		AudioManager.instance.PlaySound("sfx_button");
		InitGame();
		UpdateGameTimer(0);
		RestoreGameFromState( currentGame);
		isRazdachaBlocked = false;
		isRunnin = true;
		onRazdachaFinish();
		newGameDialog.hide();
	}

	public void onStatisticClick() {
		Debug.Log("onStatisticClick");
		AudioManager.instance.PlaySound("sfx_button");
		
		newGameDialog.hide();
		
		JSONObject data = new JSONObject();
		data.AddField("winGames", PlayerPrefs.GetInt("winGamesCount") );
		data.AddField("totalGames", PlayerPrefs.GetInt("totalGamesCount") );
		data.AddField("minTime", GameTimeToString( PlayerPrefs.GetInt("minGameTime")) );
		data.AddField("minSteps", PlayerPrefs.GetInt("minGameSteps") );
		data.AddField("record", PlayerPrefs.GetInt("gameRecord") );
		
		statisticsBox.setDataValues( data);
		statisticsBox.show();
	}

	/// <summary>
	/// Zeroes all statistics and reopens the statistics box with the new values.
	/// </summary>
	public void onStatisticReset() {
		Debug.Log("onStatisticReset");
		AudioManager.instance.PlaySound("sfx_button");
		
		PlayerPrefs.SetInt("totalGamesCount", 0);
		PlayerPrefs.SetInt("winGamesCount", 0);
		PlayerPrefs.SetInt("minGameTime", 0);
		PlayerPrefs.SetInt("minGameSteps", 0);
		PlayerPrefs.SetInt("gameRecord", 0);
		
		onStatisticClick();
	}
	
	/// <summary>
	/// After a win, the new-game dialog opens without its continue message.
	/// </summary>
	public void onGameResultCloseClick() {
		Debug.Log("onGameResultCloseClick");
		AudioManager.instance.PlaySound("sfx_button");
		resultBox.hide();
		newGameDialog.showContinueMsg(false);
		onNewGameClick();
		
	}

	/// <summary>
	/// Overwrites the initial layout used by restart with the current position; onLoadRaskladClick
	/// reads it back through RestoreGameFromState.
	/// </summary>
	public void onSaveRaskladClick() {
		JSONObject json = SaveGameStateToJSON();
		PlayerPrefs.SetString( PREFS_CURRENT_GAME, json.ToString());
	}

	public void onLoadRaskladClick() {
		string str = PlayerPrefs.GetString( PREFS_CURRENT_GAME);
		try {
			JSONObject json = new JSONObject( str);
			RestoreGameFromState( json);
		} catch( System.Exception e) {
			Debug.Log( e.Message);
		}
	}
	#endregion
}
