/*
 * A texture item that also carries a UI Text field for its label.
 */
using UnityEngine.UI;

public class LabeledTextureItem : TextureItem
{
    public Text LabelField;
}
