/*
 * ScriptableObject asset, created from the Popup System menu, that stores one sprite per button
 * colour; callers read a fixed sprite through its property or pick one by style through GetSprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogButtonSprites", menuName = "Popup System/Dialog Button Sprites")]
public class DialogButtonSprites : ScriptableObject
{
    [Header("Button Sprites (7 Styles)")]
    [SerializeField] private Sprite purple;
    [SerializeField] private Sprite darkPurple;
    [SerializeField] private Sprite green;
    [SerializeField] private Sprite darkGreen;
    [SerializeField] private Sprite red;
    [SerializeField] private Sprite blue;
    [SerializeField] private Sprite darkBlue;
    [SerializeField] private Sprite cyan;
    [SerializeField] private Sprite yellow;
    [SerializeField] private Sprite orange;
    [SerializeField] private Sprite white;
    [SerializeField] private Sprite disable;
    
    /// <summary>
    /// Read-only accessors, so the serialized sprites are assigned in the editor but cannot be
    /// replaced from code.
    /// </summary>
    public Sprite PurpleSprite => purple;
    public Sprite DarkPurpleSprite => darkPurple;
    public Sprite GreenSprite => green;
    public Sprite DarkGreenSprite => darkGreen;
    public Sprite RedSprite => red;
    public Sprite BlueSprite => blue;
    public Sprite DarkBlueSprite => darkBlue;
    public Sprite CyanSprite => cyan;
    public Sprite YellowSprite => yellow;
    public Sprite OrangeSprite => orange;
    public Sprite WhiteSprite => white;
    public Sprite DisableSprite => disable;
    
    /// <summary>
    /// Seven styles have their own case and every other value falls back to purple, so the dark
    /// variants, cyan and white are reachable only through their properties; an unassigned field
    /// returns null.
    /// </summary>
    public Sprite GetSprite(DialogButtonStyle style)
    {
        return style switch
        {
            DialogButtonStyle.Purple => purple,
            DialogButtonStyle.Green => green,
            DialogButtonStyle.Red => red,
            DialogButtonStyle.Blue => blue,
            DialogButtonStyle.Yellow => yellow,
            DialogButtonStyle.Orange => orange,
            DialogButtonStyle.Disable => disable,
            _ => purple
        };
    }
}
