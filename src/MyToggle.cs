/*
 * Wraps a UI Toggle so that each value change slides the knob transform to x = ±26 in local units
 * using DOTween, then raises OnSwitch with the new state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MyToggle : MonoBehaviour
{
    private const int TOGGLE_DX = 26;
    private const float ANI_TIME = 0.2f;

    public bool animationEnabled;
    public Toggle toggle;
    public Transform pipka;

    /// <summary>
    /// Событие переключения
    /// </summary>
    public event MethodOnSwitch OnSwitch;
    /// <summary>
    /// Тип делегата скриптового метода, вызываемого при переключении
    /// </summary>
    /// <param name="value">Значение переключения триггера</param>    
    public delegate void MethodOnSwitch(bool value);

    // Use this for initialization
    void Start()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(delegate { ToggleValueChanged(toggle); });
    }

    public void ToggleValueChanged(Toggle toggle)
    {
        Debug.Log("ToggleValueChanged " + toggle.isOn);
        // On gives x = 26 and off gives x = -26. With animation disabled the tween has zero
        // duration, so the knob jumps straight there.
        float newX = (toggle.isOn ? 1 : -1) * TOGGLE_DX;
        pipka.DOLocalMoveX(newX, animationEnabled ? ANI_TIME : 0, false);

        if (this.OnSwitch != null)
        {
            this.OnSwitch(toggle.isOn);
        }
    }

    public MyToggle ChangeValue(bool value)
    {
        // Setting isOn fires onValueChanged only when the value actually changes, and that moves
        // the knob and raises OnSwitch. The toggle must already be assigned by Start.
        toggle.isOn = value;
        return this;
    }
}
