// Stand-in for the vendor heart-rate library (HeartRateDemo), which turns the PPG light sums
// into a heart rate. The algorithm is not here: Run hands back the sample with no rate
// (0) and signal grade 0. Compiled into Verification.

/// <summary>
/// One result of HeartRateDemo.Run.
/// </summary>
public struct HeartRateOutput
{
    public double heartRate;
    public int signalGrade;
    public uint ySum;
}

public static class HeartRateDemo
{
    public static void Init()
    {
    }

    public static HeartRateOutput Run(uint ySum)
    {
        return new HeartRateOutput { ySum = ySum };
    }
}
