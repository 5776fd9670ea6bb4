/*
 * Base for app-server request tasks. A subclass builds a body with buildBasicRequestData and sends
 * it with sendRequest. onRequestComplete then screens the HTTP response and passes its text to the
 * subclass's processResult. That method usually decodes the text, maps it through
 * parseAppServerResponse and ends with complete() or processFault, which reports the problem and
 * calls fault(). InitNetworking must run first, because the static factory, application id,
 * version, failure callback and enum type it stores are read when requests are built, signed, sent
 * and parsed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Commons;
using HTTP;
using AppServer;
using System;
using SimpleJSON;
using UniSeks.Utilities;
using Tasks;
using UnityEngine;

namespace AppServer
{
    public abstract class AbstractClientTask : Task
    {
	    /// <summary>
	    /// Set only by InitNetworking and passed to Enum.ToObject in parseAppServerResponse, so
	    /// InitNetworking has to run before any response is parsed.
	    /// </summary>
	    private static Type ResultCodeType;
	    protected static RefFactory networking = null;
	    protected static string applicationId = null;
        protected static string applicationVersion = null;
		protected static Action<AbstractClientTask> _onNetworkFail;
	    /// <summary>
	    /// Applied only by the two sendRequest overloads that take a customThread argument.
	    /// </summary>
	    public int RequestTimeoutMs = 10000;
        public HTTP.Response response;
	    /// <summary>
	    /// Captured once, in milliseconds, when the task is constructed, so the "time" field and
	    /// the signature built from it always carry the same value.
	    /// </summary>
	    protected long time = GJCommon.GetTicksInMilliseconds();
	    protected readonly bool synchronous;
	    public readonly string method;
        public AbstractClientTask(string method, bool synchronous = false)
        {
            this.method = method;          
            this.synchronous = synchronous;
        }

	    /// <summary>
	    /// Stores process-wide state shared by every task, so a second call replaces the values for
	    /// all later requests. The devicePrefix assignment is a static on RefFactory and affects
	    /// every later user of it.
	    /// </summary>
	    public static void InitNetworking(RefFactory refFactory, string appId, string appVersion, Action<AbstractClientTask> onNetworkFail)
	    {
		    AbstractClientTask.networking = refFactory;
			AbstractClientTask.applicationId = appId;
			AbstractClientTask.applicationVersion = appVersion;
			AbstractClientTask._onNetworkFail = onNetworkFail;
		    AbstractClientTask.ResultCodeType = typeof (ResultCode);

			if (new GameRes().IsEnough(new GameRes(appVersion, 1)))
			{
				RefFactory.devicePrefix = "CH";
			}

	    }

        /// <summary>
        /// A null payload is still sent, under the "payload" key with a null value. "signature" can
        /// be null (see generateSignature). "userId" is added only when a player with a non-empty
        /// unique_id exists.
        /// </summary>
        protected Dictionary<string, object> buildBasicRequestData(object payload = null)
        {
            
            var data = new Dictionary<string, object>
            {
                { "appId", applicationId },
                { "appVersion", applicationVersion},
                { "signature", generateSignature(time) },
                { "time", time },
                { "payload", payload }
            };
            if (MainGame.player != null && !string.IsNullOrEmpty (MainGame.player.unique_id)) {
				data ["userId"] = MainGame.player.unique_id;
			}

            return data;
        }

        /// <summary>
        /// signature = MD5 (userId + time + token)
        /// </summary>
        private string generateSignature(long time)
        {
			// A player without an id, or a missing auth token, makes the request carry a null
			// signature instead of a hash.
			if (MainGame.player != null && string.IsNullOrEmpty(MainGame.player.unique_id))
	            return null;
	        if (string.IsNullOrEmpty(networking.AuthToken))
		        return null;
			
			var s = new StringBuilder().Append(MainGame.player.unique_id).Append(time).Append(networking.AuthToken);

            return GJCommons.MD5Sum(s.ToString());
        }

        /// <summary>
        /// A null map, for example text that did not decode to a JSON object, yields code NONE with
        /// no message or payload. Callers that check only the code treat this as success. Any
        /// integer code is converted, including ones with no named enum member.
        /// </summary>
        protected AppServerResponse parseAppServerResponse(Dictionary<string, object> ht)
        {
            AppServerResponse result = new AppServerResponse();
            if (ht != null) {
                result.msg = ht.GetString("msg");

                result.code = (ResultCode) System.Enum.ToObject(ResultCodeType, ht.GetInt("code"));

                if (ht.ContainsKey("payload"))
                    result.payload = ht["payload"];

                // Runs before the result is returned, so login invalidation has already happened
                // when the subclass inspects the code.
                processAppServerExceptions(result.code);

            } else
                result.code = ResultCode.NONE;
            return result;
        }

        /// <summary>
        /// POST method is used by default It's ok for the most of our requests.
        /// </summary>
        protected void sendRequest(Dictionary<string, object> data = null, string uri = null, string httpMethod = "post", string customThread = null)
        {
            // With no explicit uri, the task's method path is appended directly to AppServerUrl.
            // For example, "/income/list" is appended with no separator added.
            uri = string.IsNullOrEmpty(uri) ? networking.AppServerUrl + method : uri;

            Request req = new Request(httpMethod, uri, data)
            {
                synchronous = synchronous,
				defaultTimeoutMs = RequestTimeoutMs
            };

			// Requests without a custom thread id all get "appsrv".
			if(!string.IsNullOrEmpty(customThread))
				req.CustomThreadId = customThread;
			else
				req.CustomThreadId = "appsrv";

			ValneLinLogger.LogWarning(this, "Sending with:", data);

            req.Send(onRequestComplete);
        }

        protected void sendRequest(ArrayList data = null, string uri = null, string httpMethod = "post", string customThread = null)
        {
	        uri = string.IsNullOrEmpty(uri) ? networking.AppServerUrl + method : uri;

	        Request req = new Request(httpMethod, uri, data)
	        {
		        synchronous = synchronous,
		        defaultTimeoutMs = RequestTimeoutMs
	        };

	        if(!string.IsNullOrEmpty(customThread))
		        req.CustomThreadId = customThread;
	        else
		        req.CustomThreadId = "appsrv";

			ValneLinLogger.LogWarning(this, "Sending with:", data);

	        req.Send(onRequestComplete);
        }

		/// <summary>
		/// This overload sets neither defaultTimeoutMs nor CustomThreadId, so RequestTimeoutMs has
		/// no effect here and the Request keeps its own defaults.
		/// </summary>
		protected void sendRequest(ArrayList data = null, string uri = null, string httpMethod = "post")
		{
	        uri = string.IsNullOrEmpty(uri) ? networking.AppServerUrl + method : uri;

	        Request req = new Request(httpMethod, uri, data)
	        {
		        synchronous = synchronous
	        };

			ValneLinLogger.LogWarning(this, "Sending with:", data);

	        req.Send(onRequestComplete);
		}
		
        /// <summary>
        /// Called when NOT synchronous request was completed.
        /// NOT used in synchronous context.
        /// </summary>
        /// <param name="req"></param>
        protected void onRequestComplete(Request req)
        {
            // Checks run in order and each one stops at the first failure. A null response calls
            // the network-failure callback and faults without an exception report. A status
            // outside 200–299 faults with a report, for example "Response status is 304". An empty
            // body faults with a report. Only a 2xx response with text reaches processResult.
            response = req.response;

            if (response == null) {
                _onNetworkFail(this);
                processFault("Response is null", false);

                return;
            }

            if (response.status < 200 || response.status >= 300) {
                processFault("Response status is " + response.status, true);
                return;
            }

            if (string.IsNullOrEmpty(response.Text)) {
                processFault("Response is empty", true);
                return;
            }

			ValneLinLogger.LogWarning(this, "Response:", response.Text);

	        processResult(response.Text);
        }

        /// <summary>
        /// The report text is prefixed with the runtime type name, for example "[IncomeListTask]
        /// Response is empty", before fault() ends the task.
        /// </summary>
        protected virtual void processFault(string message, bool sendException = true)
        {
            if (sendException) {
                MainGame.RefFactory.SendException("[" + GetType().Name +"] " + message);
            }
            fault();
        }

        /// <summary>
        /// Method called on request complete if asynchronous. Also used in synchronous context.
        /// </summary>
        protected virtual void processResult(string result)
        {
        }

		/// <summary>
		/// SERVER_LOCKED, SESSION_NOT_FOUND and AUTHENTICATION_FAILED invalidate the login. Every
		/// other code, NONE included, goes to the subclass hook.
		/// </summary>
		private void processAppServerExceptions(ResultCode code)
		{
			switch (code)
			{
				case ResultCode.SERVER_LOCKED:
				case ResultCode.SESSION_NOT_FOUND:
				case ResultCode.AUTHENTICATION_FAILED:
					networking.invalidateLogin();
					break;

				default:
					processTaskDefinedServerExceptions(code);
					break;
			}
		}

		/// <summary>
		/// Does nothing by default. Subclasses override it to react to their own result codes.
		/// </summary>
		protected virtual void processTaskDefinedServerExceptions(ResultCode code)
		{

		}
    }
}
