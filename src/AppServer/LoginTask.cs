/*
 * Logs in to the app server with the stored player password and device details, and on success
 * saves the returned session token into networking.AuthToken. performTask first checks the player
 * id and password and faults without sending if either is missing. On failure codes meaning the
 * user is unknown or rejected, registerRequest is invoked before the task faults.
 */
using System;
using System.Collections.Generic;
using Commons;
//using STM.Security;
using MRGS;
using NorteNia.Utilities;

namespace AppServer
{
	/// <summary>
	/// The Task giving out the possibility to login to the App Server. 
	/// </summary>
	public sealed class LoginTask : AbstractClientTask
	{
		/// <summary>
		/// Called with this task when login fails with LOGIN_FAILED, AUTHENTICATION_FAILED,
		/// USER_NOT_REGISTERED or PROFILE_NOT_FOUND, just before processFault.
		/// </summary>
		public Action<LoginTask> registerRequest;
		public string sessionToken;

		public LoginTask(): base("/login")
		{
		}

		protected override void performTask()
		{
			if (!this.validateBeforeStart())
			{
				return;
			}

			// Optional ids go into "entries" only when they are non-empty. The AppsFlyer id is
			// always added, whatever it returns.
			var entries = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(GJPushNotifications.GetPushID()))
            {
                entries["oneSignalId"] = GJPushNotifications.GetPushID();
            }
            entries["appflyId"] = AppsFlyer.getAppsFlyerId();
            if (!string.IsNullOrEmpty(MainGame.GcmRegId))
            {
                entries["gcmRegisteredId"] = MainGame.GcmRegId;
            }

            if (!string.IsNullOrEmpty(MainGame.GetAdvertisingId))
            {
                entries["ads"] = MainGame.GetAdvertisingId;
            }

			var postParams = new Dictionary<string, object>
			{
                { "platform", RefFactory.Platform.ToString() },
				{ "pass", MainGame.player.ref_password },
                { "deviceInfo", RefFactory.DeviceVersion },
                { "entries", entries },
				{ "lang", GJL.GetLocaleCode() },
				{ "gdprVersion", MRGSGDPR.getInstance().getAgreedVersion() }
			};

			this.sendRequest(this.buildBasicRequestData(postParams));
		}

		protected override void processResult(string result)
		{
			var decoded = new StreamingJsonDecoder().Decode(result);
			var table = decoded as Dictionary<string, object>;
			var resp = this.parseAppServerResponse(table);
			var payload = resp.payload as Dictionary<string, object>;

			if (resp.code == ResultCode.SUCCESS && payload != null)
			{
				this.sessionToken = payload.GetString("token");
				// A success with an empty or missing token is treated as a failure and leaves
				// AuthToken unchanged.
				if (string.IsNullOrEmpty(this.sessionToken))
				{
					this.processFault("SessionToken is empty");
					return;
				}
				networking.AuthToken = sessionToken;
				this.complete();
			}
			else
			{
				if (resp.code == ResultCode.LOGIN_FAILED ||
				    resp.code == ResultCode.AUTHENTICATION_FAILED ||
				    resp.code == ResultCode.USER_NOT_REGISTERED ||
				    resp.code == ResultCode.PROFILE_NOT_FOUND)
				{
					if (this.registerRequest != null)
					{
						this.registerRequest.Invoke(this);
					}
				}
				this.processFault("Login call failed with code: " + resp.code + "[" + resp.msg + "]");
			}
		}

		/// <summary>
		/// Calls processFault itself when a check fails, so performTask only needs to return.
		/// </summary>
		private bool validateBeforeStart()
		{
            if (string.IsNullOrEmpty(MainGame.player.unique_id))
            {
                this.processFault("PlayerId is not set.");
                return false;
            }

            if (string.IsNullOrEmpty(MainGame.player.ref_password))
            {
                this.processFault("client is not registered.");
                return false;
            }
		    return true;
		}
	}
}
