/*
 * Computes a retry delay that roughly doubles per attempt: attempt n waits (2^n − 1)/2 slots,
 * capped by maxN and by the slots that fit in MaxDelay, then rounded to a multiple of Resolution.
 */
namespace RenraRa.AllaBex.ServiceModel.WebHooks;

using System;

public class ExponentialBackOffStrategy : IBackOffStrategy
{
    #region Fields
    private double maxSlots;
    private int maxN;
    private long millisecondsPerSlot;
    private TimeSpan maxDelay;
    #endregion

    #region Constructors
    public ExponentialBackOffStrategy()
    {
        // MaxDelay is still zero here, so once a slot size is set, maxSlots is 0 and every delay
        // stays zero until MaxDelay is raised.
        this.MaxDelay = this.maxDelay;
        this.MillisecondsPerSlot = 1000;
        this.Resolution = 1;
    }
    #endregion

    #region Properties
    public long MillisecondsPerSlot
    {
        get
        {
            return this.millisecondsPerSlot;
        }
        set
        {
            this.millisecondsPerSlot = value;
            this.CalculateLimits();
        }
    }

    public TimeSpan MaxDelay
    {
        get
        {
            return this.maxDelay;
        }
        set
        {
            this.maxDelay = value;
            this.CalculateLimits();
        }
    }

    public int Resolution { get; set; }
    #endregion

    #region Methods
    private void CalculateLimits()
    {
        if (this.millisecondsPerSlot > 0)
        {
            this.maxSlots = this.maxDelay.TotalMilliseconds / this.MillisecondsPerSlot;
            // For 2400 slots, log2(4802) ≈ 12.23, which rounds to maxN = 12.
            this.maxN = Convert.ToInt32(Math.Log((this.maxSlots + 1) * 2, 2));
        }
    }

    public TimeSpan CalculateDelay(int attempt)
    {
        var n = Math.Min(attempt, this.maxN);
        var slots = Math.Min((Math.Pow(2, n) - 1) * 0.5d, this.maxSlots);
        // Attempt 3 with 1500 ms slots and Resolution 2000 gives 3.5 slots = 5250 ms, rounded to
        // 6000 ms.
        var milliseconds = Math.Round(slots * this.millisecondsPerSlot / this.Resolution) * this.Resolution;
        return TimeSpan.FromMilliseconds(milliseconds);
    }
    #endregion
}
