/*
 * Holds one voice engine, created on first request and returned on every later call to GetEngine.
 */
namespace gcloud_voice
{
    public class GCloudVoice
    {
        private static IGCloudVoice instance;
        public static IGCloudVoice GetEngine()
        {
            if (instance == null)
            {
                instance = new GCloudVoiceEngine();
            }
            return instance;
        }
    }
}
