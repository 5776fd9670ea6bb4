/// <summary>
/// The player's payer group, matched against the pay groups of leaderboards and presets.
/// </summary>
public static class PaymentFlag
{
	public const int NOT_PAID = 0;
	public const int PAID = 1;

	public static readonly int[] ALL_FLAGS = { NOT_PAID, PAID };

	public static int GetCurentFlag()
	{
		Player p = MainGame.player;
		return p != null && (p.paymentsMade > 0 || p.last_payment != -1) ? PAID : NOT_PAID;
	}
}
