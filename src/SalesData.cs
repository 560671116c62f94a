/// <summary>
/// One day's sales in the sales report: pick and reference counts, the money earned, and the
/// animated height of that day's bar.
/// </summary>
[System.Serializable]
public class SalesData
{
	public int nPick;
	public int nRef;
	public int totalMoney;
	public float currentGraphHeight;
	public int targetGraphHeight;
	public float graphTimer;
}
