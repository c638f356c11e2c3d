/*
 * Base for fading dialog panels. Start caches the CanvasGroup and the optional txtContinue child.
 * show activates or deactivates the object, brings it to the front and fades it, raising OnShow
 * when the fade ends. Overlay clicks are passed on through OnOvelayClick.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

public class DialogBox : MonoBehaviour
{
	public delegate void MethodOnOvelayClick( DialogBox dialogBox );
	public delegate void MethodOnShow( DialogBox dialogBox );

	public event MethodOnOvelayClick OnOvelayClick;
	public event MethodOnShow OnShow;

	const float ANI_TIME = 0.3f;
	CanvasGroup canvasGroup;

	GameObject txtContinue;

	public bool isVisible
	{
		get
		{
			// Reports visible only once a fade-in has fully reached alpha 1, and false before
			// Start has run.
			return canvasGroup != null && canvasGroup.alpha == 1f;
		}
	}

	// Use this for initialization
	public virtual void Start ()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		Transform tr = transform.Find( "txtContinue" );
		if ( tr != null )
		{
			txtContinue = tr.gameObject;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public void show()
	{
		this.show( true, ANI_TIME );
	}

	public void show( bool flag )
	{
		this.show( flag, ANI_TIME );
	}

	/// <summary>
	/// Start must have run so that canvasGroup is set. OnShow fires after both fade-in and
	/// fade-out; when hiding, the object is deactivated before the fade begins.
	/// </summary>
	public void show( bool flag, float aniTime )
	{
		gameObject.SetActive( flag );
		transform.SetAsLastSibling();
		canvasGroup.DOFade( flag ? 1 : 0, aniTime ).OnComplete( () => {
			if ( this.OnShow != null )
			{
				this.OnShow( this );
			}
		});
	}
	
	public void hide()
	{
		this.hide( ANI_TIME );
	}

	public void hide( float aniTime )
	{
		this.show( false, aniTime );
	}
	
	public void showContinueMsg( bool flag )
	{
		if ( txtContinue != null )
		{
			txtContinue.SetActive( flag );
		}
	}
	
	public void onOverlayClick()
	{
		Debug.Log( "onOverlayClick" );
		if ( this.OnOvelayClick != null )
		{
			this.OnOvelayClick( this );
		}
	}
	
	public void onBoxClick()
	{
		Debug.Log( "onBoxClick" );
	}
	
	public void onCloseClick()
	{
		AudioManager.instance.PlaySound("sfx_button");
		this.hide();
	}
}
