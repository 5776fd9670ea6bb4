/*
 * Fetches "/income/list" and parses the "incomes" array into PlayerIncomeInfo items.
 */
using Commons;
using HTTP;
using Tasks;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
	public sealed class IncomeListTask : AbstractGetListTask<PlayerIncomeInfo>
	{
		public IncomeListTask (): base ("/income/list", "incomes")
		{
		}

		protected override void performTask ()
		{
			// No payload is sent, so the envelope carries "payload" with a null value.
			var data = buildBasicRequestData (null);
			this.sendRequest(data);
		}
	}
}
