/*
 * Maps a fixed set of abstract buttons (GenericKey) to concrete Unity key codes and display
 * strings for keyboard, Xbox 360 pad, FireTV pad, OUYA pad and phone, and answers per-frame
 * button, movement and touch queries against them. Awake picks a starting InputMode from the
 * platform checks, then copies each table into a KeyCode array indexed by the enum's integer
 * value, so the key queries need only an array read. Update switches the current mode to whichever
 * device produced movement. On each mode change, registered InputObjects are shown or hidden to
 * match the active device. An Enable/Disable counter gates every query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZalvovexInput : ZalvovexUtils.Singleton<ZalvovexInput>
{
    /// <summary>
    /// Keyboard bindings. Each value pairs the key code that is polled with the label that
    /// FormatString and GetNameFor substitute into text.
    /// </summary>
    public static readonly Dictionary<GenericKey, KeyValuePair<KeyCode, string>> KeyboardGenerics = new Dictionary
        <GenericKey, KeyValuePair<KeyCode, string>>
        {
            {GenericKey.A1, new KeyValuePair<KeyCode, string>(KeyCode.Space, "Space")},
            {GenericKey.A2, new KeyValuePair<KeyCode, string>(KeyCode.Alpha3, "#k3")},
            {GenericKey.A3, new KeyValuePair<KeyCode, string>(KeyCode.Alpha1, "#k1")},
            {GenericKey.A4, new KeyValuePair<KeyCode, string>(KeyCode.Alpha2, "#k2")},
            {GenericKey.B1, new KeyValuePair<KeyCode, string>(KeyCode.X, "X")},
            {GenericKey.B2, new KeyValuePair<KeyCode, string>(KeyCode.C, "C")},
            {GenericKey.B3, new KeyValuePair<KeyCode, string>(KeyCode.V, "V")},
            {GenericKey.B4, new KeyValuePair<KeyCode, string>(KeyCode.B, "B")},
            {GenericKey.Back, new KeyValuePair<KeyCode, string>(KeyCode.Escape, "Esc")},
        };

    /// <summary>
    /// Xbox 360 pad bindings. Every button code used here also has an entry in X360ButtonNames,
    /// which GetFullNameOfKey relies on when it indexes that table directly.
    /// </summary>
    public static readonly Dictionary<GenericKey, KeyValuePair<KeyCode, string>> X360Generics = new Dictionary
        <GenericKey, KeyValuePair<KeyCode, string>>
        {
            {GenericKey.A1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button0, "#xA")},
            {GenericKey.A2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button1, "#xB")},
            {GenericKey.A3, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button2, "#xX")},
            {GenericKey.A4, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button3, "#xY")},
            {GenericKey.B1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button5, "#xRSH")},
            {GenericKey.B2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button4, "#xLSH")},
            {GenericKey.B3, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button9, "#xRTH")},
            {GenericKey.B4, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button8, "#xLTH")},
            {GenericKey.Back, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button6, "#x_Back")},
        };

    /// <summary>
    /// FireTV pad bindings. There is no entry for B3 or B4, so Awake stores KeyCode.None in those
    /// slots of FireTVGamepadArray.
    /// </summary>
    public static readonly Dictionary<GenericKey, KeyValuePair<KeyCode, string>> FireTVGamepadGenerics = new Dictionary
        <GenericKey, KeyValuePair<KeyCode, string>>
        {
            {GenericKey.A1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button0, "#f_a")},
            {GenericKey.A2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button1, "#f_b")},
            {GenericKey.A3, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button2, "#f_x")},
            {GenericKey.A4, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button3, "#f_y")},
            {GenericKey.B1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button5, "#f_r1")},
            {GenericKey.B2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button4, "#f_l1")},
            {GenericKey.Back, new KeyValuePair<KeyCode, string>(KeyCode.Escape, "#f_back")},
        };

    /// <summary>
    /// OUYA pad bindings. Back is bound to KeyCode.None here, so it has a label but no polled key.
    /// </summary>
    public static readonly Dictionary<GenericKey, KeyValuePair<KeyCode, string>> OUYAGenerics = new Dictionary
        <GenericKey, KeyValuePair<KeyCode, string>>
        {
            {GenericKey.A1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button0, "#oO")},
            {GenericKey.A2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button1, "#oA")},
            {GenericKey.A3, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button2, "#oU")},
            {GenericKey.A4, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button3, "#oY")},
            {GenericKey.B1, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button5, "#oRSH")},
            {GenericKey.B2, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button4, "#oLSH")},
            {GenericKey.B3, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button9, "#oRTH")},
            {GenericKey.B4, new KeyValuePair<KeyCode, string>(KeyCode.Joystick1Button8, "#oLTH")},
            {GenericKey.Back, new KeyValuePair<KeyCode, string>(KeyCode.None, "#o_Back")},
        };

    public static readonly Dictionary<KeyCode, string> X360ButtonNames = new Dictionary<KeyCode, string>
    {
        {KeyCode.Joystick1Button0, "A"},
        {KeyCode.Joystick1Button1, "B"},
        {KeyCode.Joystick1Button2, "X"},
        {KeyCode.Joystick1Button3, "Y"},
        {KeyCode.Joystick1Button5, "Right Shoulder"},
        {KeyCode.Joystick1Button4, "Left Shoulder"},
        {KeyCode.Joystick1Button9, "Right Thumb"},
        {KeyCode.Joystick1Button8, "Left Thumb"},
        {KeyCode.Joystick1Button6, "Back"}
    };

    /// <summary>
    /// Phone bindings hold only Back; every other slot of PhoneArray is KeyCode.None.
    /// </summary>
    public static readonly Dictionary<GenericKey, KeyCode> PhoneGenerics = new Dictionary<GenericKey, KeyCode>
    {
        {GenericKey.Back, KeyCode.Escape}
    };

    /// <summary>
    /// Per-device lookup arrays filled by Awake, indexed by (int)GenericKey, with ten slots to
    /// cover A1 through None.
    /// </summary>
    private KeyCode[] KeyboardArray;
    private KeyCode[] X360Array;
    private KeyCode[] OUYAArray;
    private KeyCode[] FireTVGamepadArray;
    private KeyCode[] PhoneArray;
    public NGUITouchPad touchPad;

    /// <summary>
    /// Starts at 0 and counts Enable calls minus Disable calls; queries work while it is 0 or more,
    /// so one extra Disable turns input off until a matching Enable.
    /// </summary>
    private int enabledCount = 0;

    public readonly bool drawDebug;

    /// <summary>
    /// Stick values whose magnitude is at or below innerDeadZone read as 0, and values at or above
    /// outerDeadZone read as full deflection; see GetGamepadMovementVector.
    /// </summary>
    [GameVar(true)] public float innerDeadZone = 0.1f;

    [GameVar(true)] public float outerDeadZone = 0.9f;

    /// <summary>
    /// Objects whose active state follows the input mode; kept in sync by AddPlatformObject and
    /// SetInput.
    /// </summary>
    [NonSerialized] public List<InputObject> inputObjects = new List<InputObject>();

    [Serializable]
    public class InputObject
    {
        public Selector selector;
        public GameObject obj;

        /// <summary>
        /// Flags saying which input modes the object should be visible under. The ouya flag covers
        /// both OUYA and FireTVGamepad modes.
        /// </summary>
        [Serializable]
        public class Selector
        {
            public bool keyboard = true;
            public bool touch = true;
            public bool x360 = true;
            public bool ouya = true;
        }
    }

    private static string GetFullNameOfKey(GenericKey key)
    {
        // Builds text such as "A1 (Space, A)": the enum name, then the keyboard key code name,
        // then the 360 button name, with "-" for any missing binding.
        string s = key + " (" + GetKeyboardNameOfKey(key) + ", ";

        if (X360Generics.ContainsKey(key))
        {
            s += X360ButtonNames[X360Generics[key].Key];
        }
        else
        {
            s += "-";
        }

        s += ")";

        return s;
    }

    public static string GetKeyboardNameOfKey(GenericKey key)
    {
        var str = string.Empty;

        if (KeyboardGenerics.ContainsKey(key))
        {
            // Uses the KeyCode's enum name, not the label stored in the pair, so A2 yields
            // "Alpha3" rather than its label.
            str = KeyboardGenerics[key].Key.ToString();
        }
        else
        {
            str += "-";
        }

        return str;
    }

    public static void FormatString(ref string input)
    {
        // Walks every enum value; None and Nothing share a value, so the loop still terminates
        // after the same fixed set.
        var values = Enum.GetValues(typeof (GenericKey)) as GenericKey[];

        foreach (var key in values)
        {
            // Names come from the current mode; in Touch or None mode GetNameFor returns null for
            // every key, so all placeholders are left untouched.
            var name = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetNameFor(key, ZalvovexUtils.Singleton<ZalvovexInput>.Instance.inputMode);
            if (string.IsNullOrEmpty(name))
                continue;

            // The placeholder is "#" followed by the enum name, for example "#A1" or "#Back", and
            // every occurrence is replaced.
            var replacee = "#" + key;
            input = input.Replace(replacee, name);
        }
    }

    /// <summary>
    /// Returns the label for key under the given mode, or null when the mode has no table (Touch,
    /// None) or the table lacks the key (for example B3 under FireTVGamepad).
    /// </summary>
    public string GetNameFor(GenericKey key, InputMode input)
    {
        string name = null;
        KeyValuePair<KeyCode, string> val;

        if (input == InputMode.Keyboard)
        {
            if (KeyboardGenerics.TryGetValue(key, out val))
            {
                name = val.Value;
            }
        }
        else if (input == InputMode.X360)
        {
            if (X360Generics.TryGetValue(key, out val))
            {
                name = val.Value;
            }
        }
        else if (input == InputMode.OUYA)
        {
            if (OUYAGenerics.TryGetValue(key, out val))
            {
                name = val.Value;
            }
        }
        else if (input == InputMode.FireTVGamepad)
        {
            if (FireTVGamepadGenerics.TryGetValue(key, out val))
            {
                name = val.Value;
            }
        }

        return name;
    }

    public void AddPlatformObject(InputObject io)
    {
        // The object's visibility is set as soon as it is added, so it matches the current mode
        // without waiting for the next mode change.
        inputObjects.Add(io);

        UpdatePlatformObject(io);
    }

    public void RemovePlatformObject(InputObject io)
    {
        inputObjects.Remove(io);
    }

    /// <summary>
    /// Visibility is only recomputed when the mode actually changes, unless force is set; Awake
    /// uses force so objects are updated on startup even though the mode field was just assigned.
    /// </summary>
    public void SetInput(InputMode mode, bool force = false)
    {
        if (inputMode != mode || force)
        {
            inputMode = mode;

            UpdatePlatformObjects();
        }
    }

    public void UpdatePlatformObjects()
    {
        foreach (var io in inputObjects)
        {
            UpdatePlatformObject(io);
        }
    }

    /// <summary>
    /// Decides whether the object should be active under the current mode. The chain stops at the
    /// first selector flag that matches, and None mode leaves every object hidden.
    /// </summary>
    public void UpdatePlatformObject(InputObject obj)
    {
        var result = false;

        if (obj.selector.keyboard && inputMode == InputMode.Keyboard)
        {
            result = true;
        }
        else if (obj.selector.touch && inputMode == InputMode.Touch)
        {
            result = true;
        }
        else if (obj.selector.x360 && inputMode == InputMode.X360)
        {
            result = true;
        }
        else if (obj.selector.ouya)
        {
            if (inputMode == InputMode.OUYA || inputMode == InputMode.FireTVGamepad)
                result = true;
        }

        // Unity's boolean test on the GameObject skips objects that are unassigned or already
        // destroyed.
        if (obj.obj)
            obj.obj.SetActive(result);
    }

    public static bool isOuyaSystem
    {
        get
        {
            return false;
        }
    }

    public static bool isFireTVSystem
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Cache for isX360Gamepad: -1 means not yet checked, then 0 or 1.
    /// </summary>
    private static int _isX360Gamepad = -1;

    public static bool isX360Gamepad
    {
        get
        {
            if (_isX360Gamepad < 0)
            {
                // Checked once per run: true when any connected joystick name contains "360". A
                // pad connected after the first check does not change the result.
                _isX360Gamepad = System.Array.FindIndex(Input.GetJoystickNames(), o => o.Contains("360")) >= 0 ? 1 : 0;
            }
            return _isX360Gamepad == 1;
        }
    }

    public static bool isGamepadInput
    {
        get
        {
            // Reads the current mode, not the hardware, so it is true for FireTVGamepad, OUYA or
            // X360.
            return ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == InputMode.FireTVGamepad ||
                   ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == InputMode.OUYA ||
                   ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == InputMode.X360;
        }
    }

    public static bool isKeyboard
    {
        get { return true; }
    }

    public static bool isPhone
    {
        get
        {
            // True on Android, iOS or Windows Phone players; the OUYA and FireTV properties
            // currently return false, so they never exclude a device.
            return (Application.platform == RuntimePlatform.Android
                    || Application.platform == RuntimePlatform.IPhonePlayer
                    || Application.platform == RuntimePlatform.WP8Player) && !isOuyaSystem && !isFireTVSystem;
        }
    }

    /// <summary>
    /// Several names are aliases: Nothing, Undefined and Auto equal None, while Analog and Mouse
    /// equal Keyboard, so SetInput(Mouse) is the same as SetInput(Keyboard).
    /// </summary>
    public enum InputMode
    {
        Keyboard,
        Touch,
        X360,
        OUYA,
        FireTVGamepad,
        None,
        Nothing = None,
        Undefined = None,
        Auto = None,
        Analog = Keyboard,
        Mouse = Keyboard
    }

    /// <summary>
    /// The first nine values, 0 to 8, index the lookup arrays; None is 9, and Nothing is the same
    /// value.
    /// </summary>
    public enum GenericKey
    {
        A1,
        A2,
        A3,
        A4,
        B1,
        B2,
        B3,
        B4,
        Back,
        None,
        Nothing = None
    }

    private InputMode inputMode;

    // Use this for initialization
    private void Awake()
    {
        // Keyboard is the fallback. The checks run in priority order, so a 360 pad wins over the
        // phone check, and a phone wins over the FireTV check.
        inputMode = InputMode.Keyboard;

        if (isX360Gamepad)
        {
            inputMode = InputMode.X360;
        }
        else if (isOuyaSystem)
        {
            inputMode = InputMode.OUYA;
        }
        else if (isPhone)
        {
            inputMode = InputMode.Touch;
        }
        else if (isFireTVSystem)
        {
            inputMode = InputMode.FireTVGamepad;
        }

        // Forced so the mode is applied to any registered objects even when it has not changed
        // from the field's initial value.
        SetInput(inputMode, true);

        KeyboardArray = new KeyCode[10];
        X360Array = new KeyCode[10];
        OUYAArray = new KeyCode[10];
        FireTVGamepadArray = new KeyCode[10];
        PhoneArray = new KeyCode[10];

        // Iterates 0 to 9 inclusive, casting each index to GenericKey, so slot 9 (None) is filled
        // with KeyCode.None from the missing-key branches.
        for (var i = 0; i <= 9; ++i)
        {
            var key = (GenericKey) i;

            if (KeyboardGenerics.ContainsKey(key))
            {
                KeyboardArray[i] = KeyboardGenerics[key].Key;
            }
            else
            {
                KeyboardArray[i] = KeyCode.None;
            }

            if (X360Generics.ContainsKey(key))
            {
                X360Array[i] = X360Generics[key].Key;
            }
            else
            {
                X360Array[i] = KeyCode.None;
            }

            if (OUYAGenerics.ContainsKey(key))
            {
                OUYAArray[i] = OUYAGenerics[key].Key;
            }
            else
            {
                OUYAArray[i] = KeyCode.None;
            }

            if (FireTVGamepadGenerics.ContainsKey(key))
            {
                FireTVGamepadArray[i] = FireTVGamepadGenerics[key].Key;
            }
            else
            {
                FireTVGamepadArray[i] = KeyCode.None;
            }

            if (PhoneGenerics.ContainsKey(key))
            {
                PhoneArray[i] = PhoneGenerics[key];
            }
            else
            {
                PhoneArray[i] = KeyCode.None;
            }
        }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public InputMode GetInputMode()
    {
        return inputMode;
    }

    public void Enable()
    {
        enabledCount++;
    }

    public void Disable()
    {
        enabledCount--;
    }

    public bool IsEnabled()
    {
        // Uses >= 0 rather than > 0, so input is on before any Enable call.
        return enabledCount >= 0;
    }

    public void ForceFeedback(float time = 0.1f)
    {
        ZalvovexUtils.Singleton<Vibrator>.Instance.Vibrate(time);
    }

    public bool GetGenericKey(GenericKey key)
    {
        // None is rejected first, so slot 9 is never polled through these key queries.
        if (key == GenericKey.None || IsEnabled() == false)
        {
            return false;
        }

        var result = false;

        // Every device that is detected is polled and the results are ORed together, so a button
        // counts as pressed if any bound device reports it. The keyboard is always polled because
        // isKeyboard returns true.
        if (isX360Gamepad)
        {
            result = result || Input.GetKey(X360Array[(int) key]);
        }

        if (isFireTVSystem)
        {
            result = result || Input.GetKey(FireTVGamepadArray[(int) key]);
        }

        if (isPhone)
        {
            result = result || Input.GetKey(PhoneArray[(int) key]);
        }

        if (isKeyboard)
        {
            result = result || Input.GetKey(KeyboardArray[(int) key]);
        }

        return result;
    }

    public bool GetGenericKeyDown(GenericKey key)
    {
        if (key == GenericKey.None || IsEnabled() == false)
        {
            return false;
        }

        var result = false;

        // Same device order and OR rule as GetGenericKey, but with Unity's pressed-this-frame
        // test.
        if (isX360Gamepad)
        {
            result = result || Input.GetKeyDown(X360Array[(int) key]);
        }

        if (isFireTVSystem)
        {
            result = result || Input.GetKeyDown(FireTVGamepadArray[(int) key]);
        }

        if (isPhone)
        {
            result = result || Input.GetKeyDown(PhoneArray[(int) key]);
        }

        if (isKeyboard)
        {
            result = result || Input.GetKeyDown(KeyboardArray[(int) key]);
        }

        return result;
    }

    public bool GetGenericKeyUp(GenericKey key)
    {
        if (key == GenericKey.None || IsEnabled() == false)
        {
            return false;
        }

        var result = false;

        // Same device order and OR rule as GetGenericKey, but with Unity's released-this-frame
        // test.
        if (isX360Gamepad)
        {
            result = result || Input.GetKeyUp(X360Array[(int) key]);
        }

        if (isFireTVSystem)
        {
            result = result || Input.GetKeyUp(FireTVGamepadArray[(int) key]);
        }

        if (isPhone)
        {
            result = result || Input.GetKeyUp(PhoneArray[(int) key]);
        }

        if (isKeyboard)
        {
            result = result || Input.GetKeyUp(KeyboardArray[(int) key]);
        }

        return result;
    }

    public Vector2 GetMovementVector()
    {
        if (IsEnabled() == false)
        {
            return Vector2.zero;
        }

        // Sources are tried in priority order: keyboard arrows, then the touch pad, then the
        // gamepad stick; a later source is only used when every earlier one gave exactly zero.
        Vector2 vec = GetKeyboardMovementVector();

        // Since touch pad is emaculating user input, ignore input when keyboard is used.
        if (touchPad && vec == Vector2.zero)
        {
            vec = touchPad.GetDelta();
        }

        if (vec == Vector2.zero)
        {
            vec = GetGamepadMovementVector();
        }

        // Caps the length at 1 so diagonals are no faster: keyboard (1,1) has squared length 2 and
        // becomes about (0.707, 0.707).
        if (vec.sqrMagnitude > 1)
        {
            vec.Normalize();
        }

        return vec;
    }

    public Vector2 GetGamepadMovementVector()
    {
        // Returns zero unless a 360 pad is detected or the OUYA or FireTV checks report true.
        if (!isOuyaSystem && !isX360Gamepad && !isFireTVSystem)
        {
            return Vector2.zero;
        }

        Vector2 axis;

        axis.x = Input.GetAxisRaw("Horizontal");
        axis.y = Input.GetAxisRaw("Vertical");

        // Rescales each axis separately between the dead zones and keeps its sign. With 0.1 and
        // 0.9, a raw value of -0.5 gives (0.5-0.1)/0.8 = 0.5, so -0.5; 0.05 gives 0; and 0.95
        // clamps to 1.
        axis.x = Mathf.Clamp01(Mathf.InverseLerp(innerDeadZone, outerDeadZone, Mathf.Abs(axis.x)))*Mathf.Sign(axis.x);
        axis.y = Mathf.Clamp01(Mathf.InverseLerp(innerDeadZone, outerDeadZone, Mathf.Abs(axis.y)))*Mathf.Sign(axis.y);

        return axis;
    }

    public bool IsTouching()
    {
        return GetTouchCount() > 0;
    }

    public int GetTouchCount()
    {
        // Checks both the inherited component enabled flag and the Enable/Disable counter.
        if (enabled == false || IsEnabled() == false)
        {
            return 0;
        }

        if (isPhone)
        {
            return Input.touchCount;
        }

        // Off phones the left mouse button stands in for a single touch.
        return Input.GetMouseButton(0) ? 1 : 0;
    }


    /// <summary>
    /// Get raw pixel coordinate
    /// </summary>
    /// <returns></returns>
    public Vector2 GetRealTouch(int index = 0)
    {
        if (IsEnabled() == false)
        {
            return Vector2.zero;
        }

        Vector2 pos;

        // Off phones the index is ignored and the mouse position is returned. On phones an index
        // with no touch yields zero, and ended or cancelled touches are still reported.
        if (!isPhone)
        {
            pos = Input.mousePosition;
        }
        else
        {
            if (Input.touchCount <= index)
            {
                return Vector2.zero;
            }
            pos = Input.GetTouch(index).position;
        }

        return pos;
    }

    /// <summary>
    /// Get the position value in range [0,1]
    /// </summary>
    /// <returns></returns>
    public Vector2 GetTouch(int index = 0)
    {
        if (enabled == false || IsEnabled() == false)
        {
            return Vector2.zero;
        }

        Vector2 pos;

        if (!isPhone)
        {
            pos = Input.mousePosition;
        }
        else
        {
            if (Input.touchCount <= index)
            {
                return Vector2.zero;
            }
            var t = Input.GetTouch(index);

            // Touches that have ended or been cancelled report zero, just like a missing touch.
            if (t.phase != TouchPhase.Canceled && t.phase != TouchPhase.Ended)
            {
                pos = t.position;
            }
            else
            {
                return Vector2.zero;
            }
        }

        // Converts pixels to a fraction of the screen; for example x = 960 on a 1920-pixel-wide
        // screen becomes 0.5.
        pos.y /= Screen.height;
        pos.x /= Screen.width;


        return pos;
    }

    public Vector2 GetKeyboardMovementVector()
    {
        if (!isKeyboard)
        {
            return Vector2.zero;
        }

        var vec = new Vector2();

        // Each axis is set rather than summed, so when both opposite arrows are held, right beats
        // left and down beats up.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            vec.x = -1;
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            vec.x = 1;
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            vec.y = 1;
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            vec.y = -1;
        }

        return vec;
    }

    private void Update()
    {
        // The mode switches to whichever source moved this frame, and keyboard movement takes
        // precedence. SetInput ignores repeats of the current mode, so holding a direction does
        // not refresh objects every frame. A touch-only move never changes the mode here.
        if (isKeyboard && !GetKeyboardMovementVector().Equals(Vector2.zero))
        {
            SetInput(InputMode.Keyboard);
        }
        else if (!GetGamepadMovementVector().Equals(Vector2.zero))
        {
            if (isOuyaSystem)
            {
                SetInput(InputMode.OUYA);
            }
            else if (isX360Gamepad)
            {
                SetInput(InputMode.X360);
            }
            else if (isFireTVSystem)
            {
                SetInput(InputMode.FireTVGamepad);
            }
        }
    }
}

/// <summary>
/// Adds no members; it inherits everything from ZalvovexInput, and the static properties still use
/// the ZalvovexInput singleton instance.
/// </summary>
public class ShmInput : ZalvovexInput {}
