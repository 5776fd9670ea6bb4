/*
 * Storage fetch. performTask adds the requested bucket ids to a subclass-supplied payload and
 * posts it. processResult reads storageId and the buckets array and copies the buckets it
 * recognises into typed properties. "sdata" becomes a Player, decoded as JSON or through the
 * fallback decoder when it is not a JSON object. "xp" and "cri" are parsed as ints and "sid" is
 * kept as text. The task faults if the payload or buckets are missing, or if "sdata" was requested
 * and no usable save came back.
 */
using System;
using System.Collections.Generic;
using Commons;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
	public class BaseStorageTask : AbstractClientTask
	{
		protected readonly List<string> _fields;
		/// <summary>
		/// -1 until a "cri" bucket arrives.
		/// </summary>
		protected int _cri = -1;

		public BaseStorageTask (List<string> fields, string endpoint) : base (endpoint) {
			this._fields = fields;
		}
	
		public int Xp { get; protected set;	}

		public string Sid { get; protected set;	}

		public Player Save { get; protected set; }

		public string StorageId { get; protected set; }

		public int Cri {
			get {
				return this._cri;
			}
		}

		public Dictionary<string, object> RawResponse;

		protected virtual Dictionary<string, object> getPayload ()
		{
			return new Dictionary<string, object> ();
		}
		
		protected override void performTask ()
		{
			var payload = getPayload ();
			// Add throws ArgumentException if an overriding getPayload already put "bucketIds" in
			// the map.
			payload.Add ("bucketIds", this._fields);
			this.sendRequest (buildBasicRequestData (payload));
		}

		protected override void processResult (string result)
		{
			var jsonDecoder = new StreamingJsonDecoder ();
			Dictionary<string, object> ht = jsonDecoder.Decode (result) as Dictionary<string, object>;
			AppServerResponse serverResult = parseAppServerResponse (ht);

			if (serverResult.code == ResultCode.NONE) {
				RawResponse = serverResult.payload as Dictionary<string, object>;
				if (RawResponse == null) {
					processFault ("Failed to fetch storage with empty payload", true);
					return;
				}
				this.StorageId = RawResponse.GetString ("storageId");
				var buckets = RawResponse.GetArray ("buckets");
				if (buckets == null) {
					processFault ("No buckets returned", true);
					return;
				}
				// Buckets are walked from the end and non-object entries are skipped. If an id
				// repeats, the earliest entry in the array is written last and wins.
				for (int i = buckets.Count - 1; i >= 0; i--)
				{
					var bucketData = buckets [i] as Dictionary<string, object>;
					if (bucketData == null)
						continue;
					var id = bucketData.GetString("id");
					var data = bucketData.GetString("data");
					if ("sdata".Equals (id)) {
						this.Save = new Player ();
						// A decoding exception is reported and Save is reset to null. When "sdata"
						// was requested, this leads to the fault further down.
						try {
							var decoded = jsonDecoder.Decode (data) as Dictionary<string, object>;
							if (decoded != null)
								this.Save.ToDecode (decoded, false);
							else
								this.Save.FromGJCode (data, false);
						} catch (System.Exception e) {
							MainGame.RefFactory.SendException(e, null);
							this.Save = null;
						}
					}
					else if ("xp".Equals (id)) {
						int num;
						// A non-numeric xp leaves Xp unchanged.
						if (int.TryParse (data, out num))
							this.Xp = num;
					}
					else if ("sid".Equals (id)) {
						this.Sid = data;
					}
					else if ("cri".Equals (id)) {
						// TryParse writes 0 on failure, so a malformed "cri" replaces the -1
						// default with 0.
						int.TryParse (data, out this._cri);
					}

				}

				// Only requests that listed "sdata" require a save. Other bucket sets complete
				// without one.
				if (_fields.Contains("sdata") && this.Save == null) {
					processFault ("No \"sdata\" bucket returned", true);
					return;
				}

				complete ();
			} else {
				processFault ("Failed to fetch storage with code " + serverResult.code + ". Response text: " + response.Text, true);
			}
		}
	}
}
