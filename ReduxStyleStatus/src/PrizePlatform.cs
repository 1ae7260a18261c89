/*
 * Shows the league winners on a podium. Start takes the winner ids and runs a coroutine that waits
 * until every nonzero id has a cached user profile, asking the server again every two seconds. It
 * then builds one static display bike per slot, placed at the matching transform and labelled with
 * the nickname. It also registers a handler that re-equips a shown bike when an equipment change
 * arrives for its id. Finally it swaps the platform mesh material for a downloaded picture.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using sync_messages;
using UnityEngine;
using UnityEngine.UI;

public class PrizePlatform : MonoBehaviour
{
    public MBikeStyle prefab;
    public MBikeStyle[] bikes;
    public uint[] ids;
    public Transform[] trans;
    public Text[] texts;
    public MeshRenderer theMesh;
    public Material baseMat;
    public string anchor = "league";

    /// <summary>
    /// Loads the picture named by anchor from the download folder into a copy of baseMat. If the
    /// file is missing, the current material stays.
    /// </summary>
    void ChangeMesh()
    {
        string path = Path.Combine(Application.persistentDataPath, Path.Combine("DownloadPic",
            anchor + ".png"));
        FileInfo info = new FileInfo(path);
        if (info.Exists)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                // The 1x1 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image.
                Texture2D t2d = new Texture2D(1, 1);
                t2d.LoadImage(bytes);

                // Assigning a copy leaves baseMat itself unchanged.
                Material newMat = new Material(baseMat);
                newMat.mainTexture = t2d;
                theMesh.sharedMaterial = newMat;
            }
            catch { }
        }
    }

    /// <summary>
    /// Sends one profile request per id, including zero ids, which Init skips.
    /// </summary>
    void RequestUserInfo()
    {
        for (int i = 0; i < ids.Length; ++i)
        {
            NetworkController.manager.RequestUserProfile(new List<uint> { ids[i] });
        }
    }

    IEnumerator Init()
    {
        while(true)
        {
            UserInfo[] userinfos = new UserInfo[3];
            bool all_pass = true;
            // The first three entries of ids, trans and texts are read, so each array needs at
            // least three.
            for(int i = 0; i < 3; ++i)
            {
                // An id of 0 marks an empty slot. Its userinfos entry stays null, and
                // CreateMBikeStyle returns null for it.
                if (ids[i] == 0)
                    continue;
                if(!GameController.manager.TryGetUser(ids[i], out userinfos[i]))
                {
                    all_pass = false;
                    break;
                }
            }
            if(!all_pass)
            {
                RequestUserInfo();
                // Gives the requested profiles time to arrive before checking the cache again.
                yield return new WaitForSeconds(2.0f);
                continue;
            }
            
            this.bikes = new MBikeStyle[3];
            for (int i = 0; i < 3; ++i)
            {
                this.bikes[i] = CreateMBikeStyle(userinfos[i], trans[i], texts[i]);
            }

            // The handler is assigned, not added, so it replaces any handler set before.
            GameController.manager.onReceiveEquipmentChange =
                delegate (UserEquipmentChange pbs)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        if (bikes[i] == null)
                            continue;
                        if (pbs.id == bikes[i].selfBike.bikeID)
                        {
                            MBikeStyle style = bikes[i];
                            // Jerseys go to the cloth material changer. Every other type picks the
                            // accessory of that name.
                            if (pbs.type != "jerseys")
                            {
                                AccessoryChanger acer = style.GetAccessory(pbs.type);
                                acer.SetGear(string.Empty, pbs.equipment);
                            }
                            else
                            {
                                ClothMaterialChanger cmc = style.currentClothM;
                                cmc.SetCloth(pbs.equipment);
                            }
                            break;
                        }
                    }
                };

            ChangeMesh();
            // Leaves the loop, which ends the coroutine.
            break;
        }
        
    }

    void Start()
    {
        ids = GameController.manager.leagueWinners;
        StartCoroutine(Init());
    }

    /// <summary>
    /// Turns off the bike's driving, route, audio and collision components, so the bike is only a
    /// display model. It then equips the bike, parents it under the platform and moves it to the
    /// anchor transform.
    /// </summary>
    MBikeStyle CreateMBikeStyle(UserInfo userinfo, Transform tran, Text text)
    {
        if (userinfo == null)
            return null;
        MBikeStyle bike = GameObject.Instantiate<MBikeStyle>(prefab);
        bike.GetComponent<MBike>().enabled = false;
        bike.GetComponent<FixRouteControl>().enabled = false;
        AudioSource[] source = bike.GetComponents<AudioSource>();
        foreach (var item in source)
        {
            item.enabled = false;
        }
        bike.GetComponent<BikeCollisionStatus>().enabled = false;
        bike.GetComponent<MBike>().userInfo = userinfo;
        bike.selfBike.style = bike;
        bike.selfBike.bikeID = userinfo.id;

        CreateBikeEquipment(bike, userinfo);
        bike.DisableWinClothUpdate();
        // The world position and rotation are set after parenting, so the bike sits exactly on
        // tran.
        bike.transform.SetParent(transform, false);
        bike.transform.position = tran.position;
        bike.transform.rotation = tran.rotation;
        text.text = userinfo.nickname;
        return bike;
    }

    public void CreateBikeEquipment(MBikeStyle bike, UserInfo userinfo)
    {
        var frameInfo = userinfo.equipmentDict["frame"];
        var wheelGroupInfo = userinfo.equipmentDict["wheelGroup"];
        var helmetInfo = userinfo.equipmentDict["helmet"];
        var glassesInfo = userinfo.equipmentDict["glasses"];
        var gloveInfo = userinfo.equipmentDict["glove"];
        var shoesInfo = userinfo.equipmentDict["shoes"];
        var jerseysInfo = userinfo.equipmentDict["jerseys"];
        // A sex of 0 picks model 0, and any other value picks model 1.
        if (userinfo.sex == 0)
            bike.ChangeBikeModel(
                0,
                frameInfo.eid, wheelGroupInfo.eid, helmetInfo.eid, glassesInfo.eid, gloveInfo.eid, shoesInfo.eid, jerseysInfo.eid,
                frameInfo.rid, wheelGroupInfo.rid, helmetInfo.rid, glassesInfo.rid, gloveInfo.rid, shoesInfo.rid, jerseysInfo.rid);
        else
            bike.ChangeBikeModel(
                1,
                frameInfo.eid, wheelGroupInfo.eid, helmetInfo.eid, glassesInfo.eid, gloveInfo.eid, shoesInfo.eid, jerseysInfo.eid,
                frameInfo.rid, wheelGroupInfo.rid, helmetInfo.rid, glassesInfo.rid, gloveInfo.rid, shoesInfo.rid, jerseysInfo.rid);
    }
}
