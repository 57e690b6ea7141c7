/*
 * Counts overlapping busy requests under a lock. BusyChanged is raised only when the count moves
 * between zero and nonzero, so overlapping work reports busy once.
 */
namespace BeldeRia.Core.Services;

public sealed class AppBusyState
{
    private readonly object _sync = new();
    private int _busyCount;

    public static AppBusyState Current { get; } = new();

    public bool IsBusy
    {
        get
        {
            lock (_sync)
            {
                return _busyCount > 0;
            }
        }
    }

    public event Action<bool>? BusyChanged;

    /// <summary>
    /// Example: two true calls followed by one false leave IsBusy true, and a false at zero is
    /// ignored. The event is raised after the lock is released.
    /// </summary>
    public void SetBusy(object owner, bool isBusy)
    {
        bool? raisedState = null;
        lock (_sync)
        {
            if (isBusy)
            {
                _busyCount++;
                if (_busyCount == 1)
                {
                    raisedState = true;
                }
            }
            else
            {
                if (_busyCount > 0)
                {
                    _busyCount--;
                    if (_busyCount == 0)
                    {
                        raisedState = false;
                    }
                }
            }
        }

        if (raisedState.HasValue)
        {
            BusyChanged?.Invoke(raisedState.Value);
        }
    }
}
