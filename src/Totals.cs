/// <summary>
/// Holds running totals as plain public fields that all start at zero.
/// </summary>
public class Totals
{
	/**
	 * How many times the user has started the game.
	 */
	public int sessions = 0;

	/**
	 * How many times the user has paid money in the game.
	 */
	public int paymentsMade = 0;

	/**
	 * How much has the user paid?
	 */
	public int paidTotal = 0;
}
