using UnityEngine;

/// <summary>
/// Holder class only; its nested PopUp attribute is applied as [ResourcePopup.PopUp].
/// </summary>
public class ResourcePopup {
    //If you add an attribute to a variable it will be drawn as a dropdown list in the editor - > instead of million errors just select the appropiate one!
    public class PopUp : PropertyAttribute{}
}
