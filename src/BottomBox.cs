/*
 * Slides this UI panel up or down by its own height plus a margin using DOTween, rotating the
 * chevron to match, and raises OnShow when either slide ends. A blocking flag ignores requests
 * while a slide runs.
 */
using UnityEngine;
using DG.Tweening;

public class BottomBox : MonoBehaviour
{
    public GameObject chevron;

    private const float ANI_TIME = 0.3f;
    private const int EXTRA_DY = 15;

    private bool isVisible = true;
    /// <summary>
    /// Set when a slide starts and cleared in the tween's completion callback, so show and hide
    /// return at once during a slide.
    /// </summary>
    private bool isBlocked = false;

    public bool Visible { get { return isVisible; } set { isVisible = value; } }


    public delegate void MethodOnShow(BottomBox bottomBox);
    public event MethodOnShow OnShow;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void show()
    {
        if(isBlocked)
			return;	
											
		var chevronTransform = chevron.transform;
		chevronTransform.DORotate(new Vector3(0, 0, 0), ANI_TIME);
				  
        var rect = GetComponent<RectTransform>().rect;
		// SetRelative makes the target an offset, so a rect 100 units tall moves up 115 units.
		transform.DOLocalMoveY(rect.height + EXTRA_DY, ANI_TIME).SetRelative(true).OnComplete(() =>
		{
		    if(OnShow != null)
				OnShow(this);
				
			isBlocked = false;
		});
		
		this.isVisible = true;
		this.isBlocked = true;
    }

    public void hide()
    {
        if(isBlocked)
			return;
											
		var chevronTransform = chevron.transform;
		chevronTransform.DORotate(new Vector3(0, 0, 180), ANI_TIME);
									  
		var rect = GetComponent<RectTransform>().rect; 
		transform.DOLocalMoveY(-rect.height - EXTRA_DY, ANI_TIME).SetRelative(true).OnComplete(() =>
		{
			if(OnShow != null)
				OnShow(this);
						
			isBlocked = false;
		});
		
		this.isVisible = false;
		this.isBlocked = true;
    }


    public void toggle()
    {
		// isVisible flips when a slide starts, not when it ends.
		if (isVisible) {// hide the navigation bar
			hide();
		} else {
			show();
		}
	}
}
