/// <summary>
/// One sample of a recorded ride read back from a FIT file (see FitReader), replayed by the
/// challenge mirror. timestamp is milliseconds from the start of the ride.
/// </summary>
public class FitData
{
    public long timestamp;
    public float power;
    // metres from the start
    public float totalDistance;
    // m/s²
    public float acceleration;
}
