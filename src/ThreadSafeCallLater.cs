/// <summary>
/// Queues actions from any thread under one lock shared by all instances; pushing a queued action
/// again moves it last, and Get takes and clears the queue.
/// </summary>
public class ThreadSafeCallLater
{
    private static readonly object Lock = new object();
    private System.Action _actions;

    public void Push(System.Action act)
    {
        if (null == act) return;
        lock (Lock)
        {

            _actions -= act;
            _actions += act;
        }
    }

    public System.Action Get()
    {
        System.Action res;
        lock (Lock)
        {
            res = _actions;
            _actions = null;
        }
        return res;
    }
}
