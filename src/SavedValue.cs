/*
 * Wraps single persisted settings (int, bool, float and string), each bound to a key in
 * PlayerPrefsEnc.Instance. A value loads on its first read, passing the constructor's default as
 * the fallback. A write that changes it stores it and calls Save(false) at once. Bool builds on
 * Int by storing 1 or 0, and each wrapper converts implicitly to its plain value.
 */
using UnityEngine;

public class SavedValue
{
  public class Int{
    public Int(string saveKey, int defaultValue = 0){
      saveName = saveKey;
      _value = defaultValue;
      this.defaultValue = defaultValue;
    }

    private int _value;
    public int value{
      get {
        if(!loaded){
          Load();
        }
        return _value;
      }
      set {
        // Comparing through the getter forces a load first, so a set never compares against an
        // unloaded default; an unchanged value writes nothing.
        if(this.value != value){
          _value = value;
          Save();
        }
      }
    }

    private int defaultValue;
    private string saveName;
    private bool loaded;

    /// <summary>
    /// Public so callers can force a re-read of the stored value before or after first access.
    /// </summary>
    public void Load(){
      _value = PlayerPrefsEnc.Instance.GetInt(saveName, defaultValue);
      loaded = true;
    }

    /// <summary>
    /// Every change is written and saved immediately.
    /// </summary>
    private void Save(){
      PlayerPrefsEnc.Instance.SetInt(saveName, value);
      PlayerPrefsEnc.Instance.Save(false);
    }

    public override string ToString()
    {
      return value.ToString();
    }

    public static implicit operator int(Int ddata){
      return ddata.value;
    }
  }

  /// <summary>
  /// Stored as the Int 1 or 0; any stored integer other than 1 reads as false.
  /// </summary>
  public class Bool{
    public Bool(string saveKey, bool defaultValue){
      intValue = new Int(saveKey, defaultValue ? 1 : 0);
    }

    public bool value{
      get {
        return intValue.value == 1;
      }

      set {
        intValue.value = value ? 1 : 0;
      }
    }

    public override string ToString()
    {
      return value.ToString();
    }

    public void Load(){
      intValue.Load();
    }

    private Int intValue;

    public static implicit operator bool(Bool ddata){
      return ddata.value;
    }
  }

  /// <summary>
  /// Same lazy load and write-on-change as Int; the change check uses exact float equality.
  /// </summary>
  public class Float{
    public Float(string saveKey, float defaultValue){
      saveName = saveKey;
      _value = defaultValue;
      this.defaultValue = defaultValue;
    }

    private float _value;
    public float value{
      get {
        if(!loaded){
          Load();
        }
        return _value;
      }
      set {
        if(this.value != value){
          _value = value;
          Save();
        }
      }
    }

    private float defaultValue;
    private string saveName;
    private bool loaded;

    public void Load(){
      _value = PlayerPrefsEnc.Instance.GetFloat(saveName, defaultValue);
      loaded = true;
    }

    private void Save(){
      PlayerPrefsEnc.Instance.SetFloat(saveName, value);
      PlayerPrefsEnc.Instance.Save(false);
    }

    public override string ToString()
    {
      return value.ToString();
    }

    public static implicit operator float(Float ddata){
      return ddata.value;
    }
  }

  /// <summary>
  /// Same lazy load and write-on-change as Int; the change check is ordinary string equality.
  /// </summary>
  public class String{
    public String(string saveKey, string defaultValue){
      saveName = saveKey;
      _value = defaultValue;
      this.defaultValue = defaultValue;
    }

    private string _value;
    public string value{
      get {
        if(!loaded){
          Load();
        }
        return _value;
      }
      set {
        if(this.value != value){
          _value = value;
          Save();
        }
      }
    }

    private string defaultValue;
    private string saveName;
    private bool loaded;

    public void Load(){
      _value = PlayerPrefsEnc.Instance.GetString(saveName, defaultValue);
      loaded = true;
    }

    private void Save(){
      PlayerPrefsEnc.Instance.SetString(saveName, value);
      PlayerPrefsEnc.Instance.Save(false);
    }

    public override string ToString()
    {
      return value.ToString();
    }

    public static implicit operator string(String ddata){
      return ddata.value;
    }
  }
}
