/*
 * Payment verification base. The constructor splits the purchase key on "$:=$", hands the pieces
 * to the subclass's parseKey, and records whether the purchase came from a special offer.
 * processResult treats NONE as verified. For INVALID_PAYMENT or PAYMENT_ALREADY_VERIFIED, a
 * message that names an already-confirmed payment also counts as success, with the id taken from
 * the message. Other outcomes record Message or PaymentHasErrors where available and fault.
 */
using System.Collections.Generic;
using Commons;
using HTTP;
using AppServer;
using System;
using UniSeks.Utilities;
using UnityEngine;
using System.Text.RegularExpressions;

namespace AppServer
{
	public abstract class AbstractPaymentVerifyTask : AbstractClientTask
	{
		// MESSAGE FROM SERVER:
		//  -> System.Internal.OffersUserRegException: Payment 26487826 is already registered and confirmed by client.

		private static readonly System.Text.RegularExpressions.Regex regex = new Regex (@"Payment (\d+) is already registered and confirmed by client.");

		public string PaymentId { get; protected set; }

		public bool AlreadyConfirmed { get; protected set; }

		public string From { get; protected set; }

		/// <summary>
		/// Null unless specialOfferId parses as an int.
		/// </summary>
		public int? OfferId;

		public string Message;

		public bool PaymentHasErrors;

		protected int playerLevel;

		public AbstractPaymentVerifyTask (int level, string key, string specialOfferId, string endpoint) : base (endpoint)
		{
			this.playerLevel = level;
			string[] key_splitted = key.Split (new string[] { "$:=$" }, StringSplitOptions.None);
			int specialOfferIntId = 0;

			// "42" gives OfferId 42 and From "SpecialOffer". An empty string or "abc" gives From
			// "Bank" and leaves OfferId null.
			if (!string.IsNullOrEmpty (specialOfferId) && int.TryParse (specialOfferId, out specialOfferIntId)) {
				this.OfferId = specialOfferIntId;
				this.From = "SpecialOffer";
			} else {
				this.From = "Bank";
			}

			// parseKey runs inside the base constructor, before the subclass constructor body, so
			// anything it assigns must not be reset there.
			this.parseKey (key_splitted);
		}

		protected abstract void parseKey (string[] splitted);

		protected override void processResult (string result)
		{
			var jsonDecoder = new StreamingJsonDecoder ();
			Dictionary<string, object> ht = jsonDecoder.Decode (result) as Dictionary<string, object>;
			AppServerResponse serverResult = parseAppServerResponse (ht);

			if (serverResult.code == ResultCode.NONE) {
				Debug.Log ("OK. App server verified payment.");
				if (serverResult.payload != null) {
					this.PaymentId = Convert.ToString (serverResult.payload);
				}
				complete ();
				return;
			} else if (serverResult.code == ResultCode.INVALID_PAYMENT || serverResult.code == ResultCode.PAYMENT_ALREADY_VERIFIED) {
				if (!string.IsNullOrEmpty (serverResult.msg)) {
					this.Message = serverResult.msg;
					// A message such as "Payment 123 is already registered and confirmed by
					// client." sets PaymentId to "123" and AlreadyConfirmed to true, and
					// completes.
					var match = regex.Match (serverResult.msg);
					if (match.Success && match.Groups.Count > 1) {
						var group = match.Groups [1];
						if (group.Captures.Count > 0) {
							var capture = group.Captures [0];
							Debug.Log ("OK. App server already verified payment.");
							this.PaymentId = capture.Value;
							this.AlreadyConfirmed = true;

							complete ();
							return;
						}
					}
				}
				
				// Reached when the message is empty or does not match. The flag is set and
				// execution falls through to processFault.
				_responseFailed = true;
			} else if (serverResult.code == ResultCode.PAYMENT_HAS_ERRORS) {
				if (!string.IsNullOrEmpty (serverResult.msg)) {
					this.Message = serverResult.msg;
				}
				this.PaymentHasErrors = true;
			}

			// Every path that has not already completed ends here, with the raw response text in
			// the report.
			processFault("App server FAILED to verify payment with code " + serverResult.code + ". Response text: " + response.Text, true);
		}
		
	}
}
