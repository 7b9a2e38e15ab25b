namespace manager.client.Templates;
using System;
using System.Threading.Tasks;

/// <summary>
/// A class that performs periodical action
/// </summary>
public class PageRefresh : IDisposable
{
    /// <summary>Cycle task threading that should call action()</summary>
    protected Task refreshLoop;
    /// <summary>Signal that cycle task is forked and should call action()</summary>
    protected bool working;
    /// <summary>Period in ms of <see cref="action"/> calling</summary>
    public int Timeout { get; set; }
    /// <summary>Action perforder periodical calling</summary>
    protected Func<Task> action { get; set; }
    /// <summary>Time of last action completion</summary>
    public DateTime LastRefresh { get; set; }
    /// <summary>Flag for periodicaly calling</summary>
    public bool Active { get; set; }

    /// <summary>
    /// LastRefresh starts at MinValue, meaning no refresh has completed yet.
    /// </summary>
    public PageRefresh(int timeout)
    {
        this.Timeout = timeout;
        this.LastRefresh = DateTime.MinValue;
        this.Active = true;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="action">Action perforder periodical calling</param>
    /// <param name="timeout">Period of action calling</param>
    public PageRefresh(Func<Task> action, int timeout = 1000) : this(timeout)
    {
        this.action = action;
    }

    /// <summary>
    /// Running the periodical action loop in a new thread.
    /// </summary>
    public virtual void Start()
    {
        working = true;
        refreshLoop = Task.Factory.StartNew(async () =>
        {
            while (working)
            {
                try
                {
                    if (Active)
                    {
                        // The null-conditional yields a null task when no action is set, so the
                        // await throws; the catch below logs it and the loop keeps cycling.
                        await action?.Invoke();
                        // Set only after a successful call, so it records the last completed
                        // refresh, not the last attempt.
                        LastRefresh = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("RefreshLoop Exception " + ex.Message + ex.StackTrace);
                }
                // Checked again so that a Stop issued during the action ends the loop without one
                // more full delay.
                if (working)
                    await Task.Delay(this.Timeout);
            }
        });
    }

    /// <summary>
    /// Stopping a loop of periodic action calling
    /// </summary>
    public virtual void Stop()
    {
        working = false;
        // The loop task is not awaited; the reference is dropped after one period plus 50 ms, by
        // which time the loop has seen working become false.
        Task.Factory.StartNew(async () =>
        {
            await Task.Delay(Timeout + 50);
            refreshLoop = null;
        });
    }

    protected virtual void Dispose(bool disposing)
    {
        this.Stop();
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Creates and starts in one step; the caller owns the result and must Dispose it to end the
    /// loop.
    /// </summary>
    public static PageRefresh Run(Func<Task> action, int timeout = 1000)
    {
        var result = new PageRefresh(action, timeout);
        result.Start();
        return result;
    }
}
