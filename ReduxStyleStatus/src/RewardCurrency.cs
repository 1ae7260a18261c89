using UnityEngine;
using UnityEngine.UI;

public class RewardCurrency : MonoBehaviour
{     
    public Text moneyTypeText;
    public Text moneyDesText;
    public static RewardCurrency instance;
    /// <summary>
    /// Keeps a single instance: the first one wins and later copies destroy themselves.
    /// </summary>
    private void Awake() {
        if (instance == null)
        {
            // If there is not already an instance, set it to this.
            instance = this;
        }
        //If an instance already exists, destroy whatever this object is to enforce the singleton.
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        Hide();
    }

    public void Show(string type, string des, Vector3 pos)
    {
        this.gameObject.SetActive(true);
        moneyTypeText.text = type;
        moneyDesText.text = des;
        // Only x follows the target, so the tooltip stays on its own row.
        transform.position = new Vector3(pos.x, transform.position.y, transform.position.z);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the static reference so a later instance can take over.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
