namespace Utils
{
    /// <summary>
    /// In-game notices between screens: a screen dispatches a ConstEvent to the screens that
    /// listen for it. (Not the global EventManager, which holds events in the sense of races.)
    /// </summary>
    public class EventManager
    {
        public enum ConstEvent
        {
            RefreshWorkoutDetail,
        }

        static EventManager instance;

        public static EventManager Get()
        {
            if (instance == null)
                instance = new EventManager();
            return instance;
        }

        public void DispatchEvent(ConstEvent e)
        {
            // No screen of this version listens for these notices, so a dispatch reaches nobody.
        }
    }
}
