// How long the play-along's audio processing takes per call, on average.
public class RuntimeAccountant
{
    public double AverageRuntimeSec { get; private set; }

    public RuntimeAccountant(double averageRuntimeSec)
    {
        AverageRuntimeSec = averageRuntimeSec;
    }
}
