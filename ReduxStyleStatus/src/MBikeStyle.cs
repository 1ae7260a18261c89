/*
 * Changes how a bike and rider look. Gear pieces go through AccessoryChanger components on
 * currentBike, a full dress prefab can replace normalBikeModel, and the rider can switch to or
 * from a virtual character. currentBikeChanger is filled on the first ChangeBikes call and keyed
 * by changer type; getEid, ChangeGear and GetAccessory look up that dictionary, so they throw
 * KeyNotFoundException for a type it lacks. ChangeBikes always shows the normal model and destroys
 * any dress, while ChangeDress also points selfBikeCtrl.anim at the Animator of the model it
 * leaves shown.
 */
using UnityEngine;
using System.Collections.Generic;
using sync_messages;

public class MBikeStyle : MonoBehaviour
{
    public bool isVirtual;
    public FixRouteControl selfBikeCtrl;
    public MBike selfBike;
    /// <summary>
    /// Filled once by ChangeBikes from currentBike's changers; a later changer with the same type
    /// overwrites an earlier one.
    /// </summary>
    public Dictionary<string,AccessoryChanger> currentBikeChanger = new Dictionary<string, AccessoryChanger>();
    public BikePlaceHolder currentBike;
    public GameObject normalBikeModel;
    public GameObject dressBikeModel;

    public GameObject virtualPlayer;

    // The jersey's changer, and whether the jersey's wind cloth follows the ride (display copies
    // and the gear preview hold it still).
    public ClothMaterialChanger currentClothM;
    public bool winClothUpdate = true;

    public void DisableWinClothUpdate()
    {
        winClothUpdate = false;
    }

    public void EnableWinClothUpdate()
    {
        winClothUpdate = true;
    }

    /// <summary>
    /// The old seven-slot outfit: each slot with a changer on the bike gets its gear, and the jersey
    /// goes through currentClothM. model is the rider's (0 woman, 1 man), which the prefab already is.
    /// </summary>
    public void ChangeBikeModel(int model,
        string frame, string wheelGroup, string helmet, string glasses, string glove, string shoes, string jerseys,
        string frameRid, string wheelGroupRid, string helmetRid, string glassesRid, string gloveRid, string shoesRid, string jerseysRid)
    {
        // The three arrays are matched by index, so a changer whose type is at position i gets
        // eids[i] and rids[i]. Changers with types outside this list, such as "bicycle", are left
        // as they are.
        string[] types = { "frame", "wheelGroup", "helmet", "glasses", "glove", "shoes" };
        string[] eids = { frame, wheelGroup, helmet, glasses, glove, shoes };
        string[] rids = { frameRid, wheelGroupRid, helmetRid, glassesRid, gloveRid, shoesRid };
        normalBikeModel.SetActive(true);
        foreach (AccessoryChanger changer in currentBike.GetComponents<AccessoryChanger>())
        {
            int i = System.Array.IndexOf(types, changer.type);
            if (i >= 0)
            {
                changer.SetGear(eids[i], rids[i]);
            }
        }
        // Only the jersey resource id reaches the cloth changer.
        currentClothM.SetCloth(jerseysRid);
    }

    public void ChangeDress(UserInfo userinfo,bool forceVisible = false)
    {
        // No dress info means the normal model is restored. forceVisible shows the dress even when
        // the stored visible flag is false.
        var dressInfo = userinfo.dressInfo;
        if(dressInfo == null)
        {
            RemoveDress(userinfo);
            return;
        }
        this.ChangeDress(dressInfo.eid, dressInfo.rid, forceVisible || dressInfo.visible);
    }

    /// <summary>
    /// Hides the dress but still passes the stored ids; with visible false, the ids are not read.
    /// </summary>
    public void RemoveDress(UserInfo userinfo){
        var dressInfo = userinfo.dressInfo;
        if(dressInfo == null){
            this.ChangeDress(null, null, false);
            return;
        }
        this.ChangeDress(dressInfo.eid, dressInfo.rid, false);
    }

    public void ChangeDress(string eid, string rid, bool visible)
    {
        // The normal model is hidden before the resource is checked. A visible request whose
        // resource is missing therefore leaves the normal model hidden and any previous dress in
        // place.
        normalBikeModel.SetActive(!visible);
        if(visible){
            var res = GameController.manager.equipMan.GetResource(rid);
            if(res != null && res.gameObject != null){
                if(dressBikeModel != null){
                    // Detaching first takes the old dress out of the hierarchy right away, since
                    // Destroy only removes it at the end of the frame.
                    dressBikeModel.transform.SetParent(null);
                    Destroy(dressBikeModel);
                }
                dressBikeModel  = Instantiate(res.gameObject);
                // worldPositionStays false keeps the prefab's local pose under the shared parent.
                // The local position is then copied so the dress sits where the normal model does.
                dressBikeModel.transform.SetParent(normalBikeModel.transform.parent,false);
                dressBikeModel.transform.localPosition = normalBikeModel.transform.localPosition;
                // The bike controller animates whichever model is shown, so its Animator is
                // switched here and switched back on removal.
                selfBikeCtrl.anim = dressBikeModel.GetComponent<Animator>();
                return;
            }
        }  else {
            if(dressBikeModel != null){
                dressBikeModel.transform.SetParent(null);
                Destroy(dressBikeModel);
                dressBikeModel = null;
            }
            // The normal model's Animator may sit on a child, hence the search in children.
            selfBikeCtrl.anim = normalBikeModel.GetComponentInChildren<Animator>();
            return;
        }
    }

    public void ChangeBikes(UserInfo userinfo)
    {
        // A missing equipment key throws, and the catch ends the call silently without touching
        // the bike. Any exception from the inner call is swallowed too.
        var dict = userinfo.equipmentDict;
        try
        {
            var frame = dict["bicycle"];
            var helmet = dict["helmet"];
            var glass = dict["glasses"];
            var cloth = dict["jerseys"];
            this.ChangeBikes(frame.eid, helmet.eid, glass.eid, cloth.eid, frame.rid, helmet.rid, glass.rid, cloth.rid);
        } catch
        {
            return;
        }
    }

    public void ChangeBikes(string frame, string helmet, string glass, string cloth,
        string frameRid, string helmetRid, string glassRid, string clothRid)
    {
        // Gear always shows on the normal model, so any dress model is destroyed first.
        normalBikeModel.SetActive(true);
        if(dressBikeModel != null){
            dressBikeModel.transform.SetParent(null);
            Destroy(dressBikeModel);
            dressBikeModel = null;
        }

        // Built only once; each changer is handed selfBike at that time.
        if (currentBikeChanger.Count == 0)
        {
            var changers = currentBike.GetComponents<AccessoryChanger>();
            for(int i =0;i<changers.Length;i++){
                this.currentBikeChanger[changers[i].type] = changers[i];
                changers[i].selfBike = selfBike;
            }
        }
        // All four types must have a changer on currentBike, or the lookup throws.
        this.currentBikeChanger["bicycle"].SetGear(frame,frameRid);
        this.currentBikeChanger["helmet"].SetGear(helmet, helmetRid);
        this.currentBikeChanger["glasses"].SetGear(glass, glassRid);
        this.currentBikeChanger["jerseys"].SetGear(cloth, clothRid);


    }

    public string getEid(string t){
        return this.currentBikeChanger[t].eid;
    }

    public void ChangeGear(string eid, string rid, string type){
        this.currentBikeChanger[type].SetGear(eid, rid);
    }

    public AccessoryChanger GetAccessory(string name)
    {
        return this.currentBikeChanger[name];
    }

    /// <summary>
    /// Any existing virtualPlayer is destroyed and the real bike is hidden; virtualPlayer stays
    /// null afterwards.
    /// </summary>
    public void SwitchToVirtualCharacter(string virtualid)
    {
        isVirtual = true;
        if(this.virtualPlayer != null){
            GameObject.Destroy(this.virtualPlayer.gameObject);
            this.virtualPlayer = null;
        }
        if(this.currentBike != null){
            this.currentBike.gameObject.SetActive(false);
        }
    }
    

    /// <summary>
    /// Unlike the switch to virtual, here the virtual player is only hidden, not destroyed.
    /// </summary>
    public void SwitchToRealCharacter()
    {
        isVirtual = false;
        if(this.virtualPlayer != null){
            this.virtualPlayer.gameObject.SetActive(false);
        }
        if(this.currentBike != null){
            this.currentBike.gameObject.SetActive(true);
        }
    }
}
