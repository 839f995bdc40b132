/*
 * Pairs a value, starting at the given default, with a save key.
 */
using UnityEngine;

public class EditorSavedValue<T>
{
  public EditorSavedValue(string saveKey, T defaultValue){
    saveName = saveKey;
    value = defaultValue;
  }

  public T value;
  private string saveName;
}
