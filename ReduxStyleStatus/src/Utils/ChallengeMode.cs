namespace Utils
{
    /// <summary>
    /// Mode of a ride entered again from a saved record. LanveviaSTManager sends it as the map value
    /// of NetworkController.SendEnterRoom, where a first entry sends map 6.
    /// </summary>
    public enum ChallengeMode : uint
    {
        DIFFICULTY = 6,
    }
}
