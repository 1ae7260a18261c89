/*
 * Every two seconds, starting on the first Update, updates a connection icon and a latency label.
 * When NetworkController reports no connection, both turn grey with an offline text. Otherwise the
 * icon follows the reachability type and the truncated round-trip time is coloured by its size.
 */
using UnityEngine;
using UnityEngine.UI;

using NetReachability = UnityEngine.NetworkReachability;
using Random = UnityEngine.Random;


public class NetCtrl : MonoBehaviour
{
    public Image img;
    public Text lagText;
    public Sprite[] sprites;
    private float timer = 2f;

    void Ping()
    {
        if (!NetworkController.manager.isConnected)
        {
            
            img.sprite = sprites[2];
            lagText.text = I18N.manager.GetText("OffLine");
            img.color = Color.grey;
            lagText.color = Color.grey;
            return;

        }
        // sprites needs at least three entries: index 1 for local-area, 0 for carrier data and 2
        // for offline. With no reachability, the previous sprite stays.
        if (Application.internetReachability == NetReachability.ReachableViaLocalAreaNetwork)
      
        {
        
        
            img.sprite = sprites[1];

        }else if (Application.internetReachability == NetReachability.ReachableViaCarrierDataNetwork)
      
        {
        
        
            img.sprite = sprites[0];

        }
        float ping = NetworkController.manager.GetRoundTripTime();
        lagText.text = (int) ping + "ms";

        img.color = GetColorByLag(ping);
        lagText.color = GetColorByLag(ping);
    }

    /// <summary>
    /// Above 500 is red, 100 to 500 is yellow and below 100 is green. For example, 500 gives yellow
    /// and 99.9 gives green.
    /// </summary>
    private Color GetColorByLag(float time)
    {
        if (time > 500)
        {
            return Color.red;
        }
        else if (time >= 100)
        {
            return Color.yellow;
        }

        return Color.green;
    }
    void Update()
    {
        
        
            timer += Time.deltaTime;
            if (timer >= 2f)
            {
                timer -= 2f;
                Ping();
            }
    }
    

}
