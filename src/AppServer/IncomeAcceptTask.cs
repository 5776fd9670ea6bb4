/*
 * Sends income ids to /income/accept. On a success reply with a dictionary payload, it copies the
 * payload's "faults" list into Faults and completes. Every other reply, including a success with a
 * missing or non-dictionary payload, goes to processFault.
 */
using System;
using System.Collections.Generic;
using NorteNia.Utilities;
using Commons;

namespace AppServer
{
    public sealed class IncomeAcceptTask : AbstractClientTask
    {
        private string[] incomes;
        /// <summary>
        /// Starts as an empty array, so Faults is never null. It stays empty when the reply has no
        /// faults list.
        /// </summary>
        private string[] _faults = new string[0];
        /// <summary>
        /// Returns the faults as string.
        /// </summary>
        public string[] Faults
        {
            get { return _faults; }
        }

        public IncomeAcceptTask(string[] incomes) : base("/income/accept")
        {
            this.incomes = incomes;
        }

        protected override void performTask()
        {
            Dictionary<string, object> postParams = new Dictionary<string, object>();
            postParams.Add("incomeIds", incomes);

            this.sendRequest(this.buildBasicRequestData(postParams));
        }

        protected override void processResult(string result)
        {
            System.Object decoded = new StreamingJsonDecoder().Decode(result);
            var table = decoded as Dictionary<string, object>;
            var resp = this.parseAppServerResponse(table);
            if (resp.code == ResultCode.SUCCESS && resp.payload != null)
            {
                var t = resp.payload as Dictionary<string, object>;
                if (t != null)
                {
                    var faults = t.GetArray("faults");
                    if (faults != null)
                    {
                        _faults = new string[faults.Count];
                        // Fills by index, so the server's order is kept; entries that are not
                        // strings become null.
                        for (int i = faults.Count - 1; i >= 0; i--)
                        {
                            _faults[i] = faults[i] as string;
                        }
                    }
                    complete();
                    return;
                }
            }
            // The second argument is false only for SESSION_NOT_FOUND, the same rule most tasks
            // here use.
            processFault("Accept income from server failed: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
        }
    }
}
