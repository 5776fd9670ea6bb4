/*
 * Generic list fetch. processResult decodes the JSON reply, reads the array stored under
 * payloadName inside the payload object, and builds one T per element through T.Init. The task
 * completes whenever the payload is an object, even if the named array is absent. It faults on a
 * non-NONE code or on a missing or non-object payload.
 */
using System.Collections.Generic;
using Commons;
using HTTP;
using AppServer;
using UniSeks.Utilities;
using UnityEngine;

namespace AppServer
{
    public abstract class AbstractGetListTask<T> : AbstractClientTask where T : IValueObject, new()
    {
        /// <summary>
        /// Stays null until a successful reply contains the named array, so List can be null after
        /// complete().
        /// </summary>
        protected T[] _list;
		
        public T[] List
        {
            get { return _list; }
        }
		
        protected string payloadName;

        public AbstractGetListTask(string methodPath, string payloadName) : base(methodPath)
        {
            this.payloadName = payloadName;
        }

        protected override void performTask()
        {
        }

        protected override void processResult(string result)
        {
            var jsonDecoder = new StreamingJsonDecoder();
            Dictionary<string, object> ht = jsonDecoder.Decode(result) as Dictionary<string, object>;
            AppServerResponse serverResult = parseAppServerResponse(ht);

            // A NONE code with a null payload lands in the outer else, as does any error code.
            if (serverResult.code == ResultCode.NONE && serverResult.payload != null)
            {
                Dictionary<string, object> payloadHT = serverResult.payload as Dictionary<string, object>;
				
                if (payloadHT != null)
                {
	                var dynamics = payloadHT.GetArray(payloadName);
                    if(dynamics != null)
                    {
						// The array is filled from the last index down, but each element goes to
						// its own index, so server order is kept. A non-object element reaches
						// Init as null.
						_list = new T[dynamics.Count];
						for (int i = dynamics.Count - 1; i >= 0; i--)
						{
							var ctHT = dynamics [i] as Dictionary<string, object>;
							var ct = new T();
							ct.Init(ctHT);
							_list[i] = ct;
						}
                    }
					                    
                    complete();
                }
                else
                {
                    // Here the payload exists but is not an object. The exception report is
                    // skipped only for SESSION_NOT_FOUND.
                    processFault("Getting list from server failed: " + serverResult.code + "[" + serverResult.msg + "]", serverResult.code != ResultCode.SESSION_NOT_FOUND);
                    return;
                }
            }
            else
            {
                processFault("Getting list from server failed: " + serverResult.code + "[" + serverResult.msg + "]", serverResult.code != ResultCode.SESSION_NOT_FOUND);
            }
        }
    }
}
