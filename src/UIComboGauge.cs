/// <summary>
/// A UIGauge with nothing added, so it fills and drains exactly as the base gauge does.
/// </summary>
public class UIComboGauge : UIGauge
{
}
