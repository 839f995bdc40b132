/*
 * Base for components that also run in the editor and report whether a condition is met, plus a
 * description of it. DrawGUI appends one indented line per requirement to a label, marking
 * completed ones with " - done".
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class Requirement : MonoBehaviour {
	public string requirementGuid = string.Empty;
    
    public int order;
    
    public abstract bool IsCompleted();
    
    //Returns the description of the requirement, using appropriate variables
    public abstract string GetDescription();

    public bool saveProgress = true;

    [System.NonSerialized]
    public bool completeInSave;

    public virtual void DrawGUI(UILabel label)
    {
        label.text += "  " + GetDescription() + (IsCompleted() ? " - done" : string.Empty) + "\n";
    }
}
