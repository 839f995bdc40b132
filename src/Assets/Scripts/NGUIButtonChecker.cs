/*
 * Wraps an NGUI button so it can be pressed by touch, a mapped key, button-group navigation or any
 * screen touch, and latches the press for code that polls it. SetupButton makes sure a BoxCollider
 * and a UIButton exist. Update turns key, group and touch input into the same OnPress calls NGUI
 * sends for touches. OnPress tracks pressed and sets pressedOnce on release, which PressedOnce
 * consumes. Outside touch mode, a key hint sprite is placed at the widget's right edge, and drags
 * can cancel a pending press.
 */
using UnityEngine;

public class NGUIButtonChecker : MonoBehaviour {
    private const float buttonKeyShiftX = 0f;
    
    [GameVar(true)]
    public ZalvovexInput.GenericKey key = ZalvovexInput.GenericKey.None;
    [System.NonSerialized]
    public bool pressed = false;
    private bool pressedOnce = false;

    /// <summary>
    /// Set by a drag, this flag swallows the release of that touch and is cleared once a new press
    /// begins.
    /// </summary>
    private bool disableTillNextPress = false;

    [GameVar(true)]
    public bool disablePressOnDrag = false;

    [GameVar(true)]
    public bool disablePressOnDragOutOfBounds = true;

    [System.NonSerialized]
    public UIButton button;

    [GameVar(true)]
    public bool vibrateOnPress = true;
    [GameVar(true)]
    public bool vibrateOnUnpress = false;
    [GameVar(true)]
    public bool useButtonSprite = true;

    [GameVar(true)]
    public bool inButtonGroup = false;
    [GameVar(true)]
    public int priorityInGroup;

    [GameVar(true)]
    public bool fullScreenTouchToggles = false;

    private Vector3 baseScale;
    private TweenScale _tween;
    /// <summary>
    /// Created on first use, it pulses between the scale at that moment and that scale times
    /// activeButtonTweenScale. It runs on unscaled time.
    /// </summary>
    private TweenScale tween {
        get {
            if(_tween == null) {
                _tween = gameObject.AddComponent<TweenScale>();
                _tween.method = UITweener.Method.EaseInOut;
                _tween.style = UITweener.Style.PingPong;
                _tween.to = transform.localScale;
                _tween.from = transform.localScale * ZalvovexUtils.Singleton<NTDSettings>.Instance.activeButtonTweenScale;
                _tween.ignoreTimeScale = true;
            }
            return _tween;
        }
    }

    public GameObject dragTarget;

    GameObject buttonSprite;
    UILabel label;

    void Awake() {
        baseScale = transform.localScale;
        SetupButton();
    }

    bool ShouldDisplayButtonSprite() {
        // The hint is shown only in key or controller input modes, and only when the button has a
        // key or belongs to a group.
        return ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.Touch && 
            ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.Auto && 
            (key != ZalvovexInput.GenericKey.None || inButtonGroup) &&
                useButtonSprite;
    }

    void SetupButtonSprite() {
        if(ShouldDisplayButtonSprite()) {
            if(buttonSprite == null) {
                NGUIInputButtonSprite[] sprites = gameObject.GetComponentsInChildren<NGUIInputButtonSprite>(true);
                
                // Reuses an existing child NGUIInputButtonSprite if there is one; otherwise it
                // instantiates the buttonKey prefab.
                if(sprites.Length > 0) {
                    buttonSprite = sprites[0].gameObject;
                    if(sprites.Length > 1) {
                        Debug.LogError("NGUIInputButtonSprites > 1");
                    }
                }
                else {
                    buttonSprite = Instantiate(ZalvovexUtils.Singleton<NTDSettings>.Instance.buttonKey) as GameObject;
                }
                buttonSprite.transform.parent = transform;
                buttonSprite.transform.localPosition = Vector3.zero;
                buttonSprite.transform.localRotation = Quaternion.identity;
                buttonSprite.transform.localScale = Vector3.one;
            }
            // The hint is hidden while the bounds are measured, so its own widgets do not widen
            // the bounds it is placed against.
            buttonSprite.gameObject.SetActive(false);
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
            buttonSprite.transform.localPosition = 
                new Vector3(bounds.center.x + bounds.size.x / 2f + buttonKeyShiftX, bounds.center.y);
            buttonSprite.gameObject.SetActive(true);
            // A group button without its own key shows A1, the key that presses the active group
            // member.
            buttonSprite.GetComponentInChildren<NGUIInputButtonSprite>().key = 
                key != ZalvovexInput.GenericKey.None ? key : ZalvovexInput.GenericKey.A1;
            
            // don't assume there is a label
            label = null;

            if(inButtonGroup) {
                // Group members start with the hint hidden; Update shows it only on the active
                // button.
                buttonSprite.gameObject.SetActive(false);
            }
        }
    }

    public void ReScanCollider() {
        BoxCollider col = GetComponent<BoxCollider>();
        if(col != null) {

            // disable buggin button sprite so bounds don't get bad
            if(buttonSprite != null) {
                buttonSprite.gameObject.SetActive(false);
            }

            // enable/disable collider so it recognizes the new bounds
            col.enabled = false;
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
            col.center = (bounds.center);
            col.size = (bounds.size);
            col.enabled = true;

            // The hint is placed again against the new bounds.
            SetupButtonSprite();

        }
    }

    void SetupButton() {

        BoxCollider col = GetComponent<BoxCollider>();
        // Only a newly added collider is sized from the widgets; an existing collider keeps its
        // size.
        if(col == null) {
            col = gameObject.AddComponent<BoxCollider>();
            ReScanCollider();
        }

        if(button == null) {
            button = GetComponent<UIButton>();
        }
        // With no UIButton present, one is added that tweens the first child sprite, or this
        // object if there is none.
        if(button == null) {
            UISprite sprite = GetComponentInChildren<UISprite>();
            if(sprite != null) {
                button = gameObject.AddComponent<UIButton>();
                button.tweenTarget = sprite.gameObject;
            }
            else {
                button = gameObject.AddComponent<UIButton>();
                button.tweenTarget = gameObject;
            }
            button.hover = Color.white;
        }
        button.isEnabled = true;
    }

    void Update() {

        // Outside touch mode, a key down presses and a key up releases only if the button is
        // pressed. In touch mode, NGUI's own touch events call OnPress.
        if(ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.Touch) {
            
            // handle key input:
                    // keyboard input:
            if(button.isEnabled && ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKeyDown(key)) {
                // button.OnPress drives NGUI's visual state, and OnPress drives the press latch.
                button.OnPress(true);
                OnPress(true);
            }
            
            // once released, it may be released by code instead (ex StopAssign)
            else if(pressed && ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKeyUp(key)) {
                button.OnPress(false);
                OnPress(false);
            }
            


            if(inButtonGroup) {
                
                // show or hide the key button sprite:
                if(buttonSprite) {
                    buttonSprite.gameObject.SetActive(this == NGUIButtonGroupManager.activeButton);
                }
                
                // do grouping logic
                if(this == NGUIButtonGroupManager.activeButton) {
                    // The pulse restarts whenever this button becomes the active group member.
                    if(!tween.enabled) {
                        tween.Reset();
                        tween.Play(true);
                    }
                    if(button.isEnabled && ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKeyDown(ZalvovexInput.GenericKey.A1)) {
                        button.OnPress(true);
                        OnPress(true);
                    }
                    else if(pressed && ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetGenericKeyUp(ZalvovexInput.GenericKey.A1)) {
                        button.OnPress(false);
                        OnPress(false);
                    }
                }
                else {
                    tween.enabled = false;
                    transform.localScale = baseScale;
                    // A held button that loses focus is released without counting as a click,
                    // because ResetPress clears pressedOnce. In Auto mode the press is kept.
                    if(pressed && 
                        ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != ZalvovexInput.InputMode.Auto) {

                        button.OnPress(false);
                        ResetPress();
                    }
                }
            }
        }

        // handle screen touch begin/end
        if(fullScreenTouchToggles) {
            // Any touch presses the button, and it releases once all touches end.
            bool touching = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetTouchCount() > 0;
            if(button.isEnabled && touching && !pressed) {
                button.OnPress(true);
                OnPress(true);
            }
            else if(pressed && !touching && pressed) {
                button.OnPress(false);
                OnPress(false);
            }
        }
    }

    public UILabel GetLabel() {
        if(label == null) {
            UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>(true);
            UILabel buttonLabel = null;
            if(buttonSprite != null) {
                // Only the hint's first label is excluded; the first other label found is cached.
                buttonLabel = buttonSprite.GetComponentsInChildren<UILabel>(true)[0];
            }
            for(int i = 0; i < labels.Length; i++) {
                if(labels[i] != buttonLabel) {
                    label = labels[i];
                    break;
                }
            }
        }
        return label;
    }

    void OnEnable() {
        // Clears stale press and drag state left over from before the button was disabled.
        ResetPress();
        disableTillNextPress = false;
        SetupButtonSprite();
    }

    void OnDisable() {
        ResetPress();
        if(inButtonGroup) {
            tween.enabled = false;
        }   
        // Restores the scale in case the button was disabled in the middle of a pulse.
        transform.localScale = baseScale;
        if(buttonSprite != null) {
            buttonSprite.gameObject.SetActive(false);
        }
    }

    void OnPress(bool p) {
        pressed = p;
        if(pressed && vibrateOnPress) {
            NTDSettings.ButtonPressFeedback(true, true);
        }
        // A release after a drag gives no vibration and no click.
        if(!pressed && vibrateOnUnpress && !disableTillNextPress) {
            NTDSettings.ButtonPressFeedback(true, true);
        }
        if(!pressed && !disableTillNextPress) {
            pressedOnce = true;
        }

        if(disableTillNextPress) {
            pressed = false;
            pressedOnce = false;
            // After a drag, the next press clears the flag but still reads as not pressed; its
            // release then counts normally.
            if(p) { // wait for a release event:
                disableTillNextPress = false;
            }
        }
    }

    public void SetButtonEnabled(bool en) {
        SetupButton();
        button.isEnabled = en;
        // Disabling also drops any click that is still pending, so it is not reported later.
        if(!en) {
            ResetPress();
        }
    }

    public void ResetPress() {
        pressed = false;
        pressedOnce = false;
    }

    public bool PressedOnce() { // publicly called, like towards the end of an update method
        // A release is reported once and then consumed. While the button is disabled, nothing is
        // reported and the latch is left as it is.
        if(pressedOnce && button.isEnabled) {
            ResetPress();
            return true;
        }
        return false;
    }

    void OnDrag(Vector2 pos) {
        // Any drag cancels the press when disablePressOnDrag is set. Otherwise a drag cancels it
        // only once the touch is over another object. The drag is always forwarded to dragTarget.
        if(disablePressOnDrag) {
            disableTillNextPress = true;
        }
        else if(disablePressOnDragOutOfBounds && UICamera.currentTouch.current != gameObject) {
            disableTillNextPress = true;
        }
        if(dragTarget) {
            dragTarget.SendMessage("OnDrag", pos, SendMessageOptions.DontRequireReceiver);
        }
    }
}
