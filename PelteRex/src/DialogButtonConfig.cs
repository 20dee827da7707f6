/*
 * Carries one dialog button's label, colour style, click callback and close-on-click flag; the
 * parameterless constructor keeps the defaults, an "OK" label that closes the dialog.
 */
using System;

[Serializable]
public class DialogButtonConfig
{
    public string Text { get; set; } = "OK";
    public DialogButtonStyle Style { get; set; }
    public Action OnClick { get; set; }
    public bool CloseOnClick { get; set; } = true;
    
    public DialogButtonConfig() { }
    
    public DialogButtonConfig(string text, DialogButtonStyle style = DialogButtonStyle.Purple, Action onClick = null, bool closeOnClick = true)
    {
        Text = text;
        Style = style;
        OnClick = onClick;
        CloseOnClick = closeOnClick;
    }
}
