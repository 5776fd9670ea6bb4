/*
 * Fetches "/preset/list" and parses the "presets" array into GamePreset items. Only the platform
 * is sent, with no locale.
 */
using System.Collections.Generic;
using Commons;
using HTTP;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
	public sealed class PresetListTask : AbstractGetListTask<GamePreset>
	{
		public PresetListTask () : base ("/preset/list", "presets")
		{
		}
		
		protected override void performTask ()
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();

			payload.Add("platform", RefFactory.Platform.ToString());

			this.sendRequest(buildBasicRequestData(payload));
		}
	}
}
