/// <summary>
/// Pairs a display title string with a PanelType value; both stay settable after construction.
/// </summary>
public struct PanelTitle
{
    public string Title { get; set; }
    public PanelType PanelType { get; set; }

    public PanelTitle(string title, PanelType panelType)
    {
        Title = title;
        PanelType = panelType;
    }
}
