/// <summary>
/// An achievements panel that, after the base setup in InitPanel, only registers its PanelType.
/// </summary>
public class PanelAchivement : PanelBase
{
    public override void InitPanel(UiManager uiManager)   
    {
        base.InitPanel(uiManager);
        typePanel = PanelType.Achivement;
    }
    private void Start()
    {  
  
    }

    private void OnEnable()
    {

    }




}
