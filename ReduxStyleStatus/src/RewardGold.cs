/// <summary>
/// Holds the daily gold reward state. UpdateReward records the claimed amount and marks it
/// received.
/// </summary>
public class RewardGold {

    public float totalDistance;
    public int gold;
    public bool receive;
    public long time;
    public int award;
    public int maxAward;
    public int totalGold = 100;

    public void UpdateReward(int _gold)
    {
        gold = _gold;
        receive = true;
    }
}
