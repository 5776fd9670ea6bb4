/*
 * Starts a Unity WWW request to the host when constructed and lets callers poll isDone, then check
 * HasError.
 */
namespace FentaDex
{
    public class Ping
    {
        private UnityEngine.WWW _www;

        public float time = 1;
        public string error = string.Empty;


        /// <summary>
        /// True only on the first read after the request finishes; that read keeps its error and
        /// disposes the request, and later reads return false.
        /// </summary>
        public bool isDone
        {
            get
            {
                if (_www == null) return false;
                if (_www.isDone)
                {
                    error = _www.error;
                    _www.Dispose();
                    _www = null;
                    return true;
                }
                return false;
            }
        }

        public bool HasError { get { return !string.IsNullOrEmpty(error); } }

        public Ping(string host)
        {
            _www = new UnityEngine.WWW(host);
        }

        public void Dispose()
        {
            if (null != _www)
                _www.Dispose();
        }
    }
}
