/*
 * Keeps one persistent instance in the static manager field across scene loads. Any later instance
 * destroys its own GameObject in Awake.
 */
using UnityEngine;
using LitJson;
using ProtoBuf;
using Utils;
using FitDotNet;
using Newtonsoft.Json;
using UniRx;

public class CommonDataManager : MonoBehaviour
{
    #region 成员变量

    public static CommonDataManager manager;
    #endregion 成员变量
   
    // Use this for initialization
    void Awake()
    {
        if(manager == null) 
        {
            manager = this;
            DontDestroyOnLoad(gameObject);
        }else
        if (manager != this)
        {
            Destroy(gameObject);
        }
    }
}
