/// <summary>
/// One castle chest level: reached at need_pop population; fills with income.coins over time
/// seconds; a full collect also drops dop_income.
/// </summary>
[System.Serializable]
public class TaxInfo
{
	public int need_pop;
	public int time = 3600;
	public GameRes income = new GameRes();
	public UniversalDrop dop_income = new UniversalDrop();
}
