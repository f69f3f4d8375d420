/// <summary>
/// The arrival display, with the button the platform menu waits on.
/// </summary>
public class ArrivalHUDView : GuiView
{
	public GuiButton Button;
}
