/*
 * Turns JSON arrays from the notice endpoints into announcement, rolling-message and popup
 * objects, and keeps them in three public collections for other code to read. Each parse method
 * reads fields by key with explicit casts, so a missing key or a value of another JSON type
 * throws. Every method catches that exception and only logs it. Announcements are replaced on each
 * parse, rolling messages are merged by id, and popups are appended one at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using sync_messages;
using LitJson;

public class CSMessageMan 
{
    public List<Announcement> annos = new List<Announcement>();
    /// <summary>
    /// Keyed by rid, so a rolling message that arrives again with the same id overwrites the
    /// earlier entry instead of adding a second one.
    /// </summary>
    public Dictionary<int, RollingMsg> rollings = new Dictionary<int, RollingMsg>();
    public List<PopupMsg> popups = new List<PopupMsg>();

    public string post_url = "/api/v1/notice/announcement";
    public string roll_url = "/api/v1/notice/rolling";

    public void ParseAnnouncement(LitJson.JsonData data) 
    {
        try {
            JsonData jd = data;
            int cnt = jd.Count;
            // The list is cleared before the loop. If an entry throws partway through, the
            // announcements parsed before it stay in the list and the rest are dropped.
            annos.Clear();
            for(int i = 0; i < cnt; i ++) {
                JsonData da = jd[i];

                Announcement ann = new Announcement();
                ann.aid = (int)da["aid"];

                ann.title = (string)da["title"];
                ann.tags = new string[da["tags"].Count];
                ann.type = (string)da["type"];
                ann.image_height = (int)da["height"];
                ann.image_width = (int)da["width"];
                ann.image_url = (string)da["url"];
                ann.pic_link = (string)da["pic_link"];
                for(int ii = 0; ii < da["tags"].Count; ii ++) {
                    ann.tags[ii] = (string)da["tags"][ii];
                }

                ann.content = (string)da["content"];
                // Publisher has its own try, so an entry whose publisher cannot be read gets a
                // fixed default name instead of ending the whole parse.
                try {
                    ann.publisher = (string)da["publisher"];

                } catch {
                    ann.publisher = "Lanvevia";
                }
                ann.publish_at = (string)da["publish_at"];

                annos.Add(ann);
            }

        } catch(System.Exception e) {
            Debug.Log("Parse Announcement error!");
            Debug.Log(e.Message);
        }
    }

    public void ParseRollingMsg(LitJson.JsonData data) 
    {
        try {
            JsonData jd = data;

            int cnt = jd.Count;

            // Each item is parsed inside its own try in ParseOneRollingMsg, so one bad item is
            // logged and skipped while the others still load. Existing entries that are absent
            // from this array are kept.
            for(int i = 0; i < cnt; i ++) {
                JsonData da = jd[i];
                ParseOneRollingMsg(da);
            }

        } catch(System.Exception e) {
            Debug.Log("Parse rolling msg error!");
            Debug.Log(e.Message);
        }
    }

    public void ParseOneRollingMsg(LitJson.JsonData item) 
    {
        try 
        {
            RollingMsg msg = new RollingMsg();
            msg.rid = (int)item["rid"];
            msg.title = (string)item["title"];
            msg.content = (string)item["content"];
            msg.interval = (int)item["interval"];
            msg.endtime = (int)item["endtime"];

            rollings[msg.rid] = msg;
        } catch(System.Exception e) {
            Debug.Log("Parse One Rolling Msg Error");
            Debug.Log(e.Message);
        }
    }

    public void ParseOnePopMsg(LitJson.JsonData data) 
    {
        try 
        {
            PopupMsg msg = new PopupMsg();
            msg.aid = (int)data["aid"];


            msg.style = (string)data["style"];
            msg.title = (string)data["title"];
            msg.content = (string)data["content"];
            try {
                // extra stays raw JsonData for the consumer to interpret; null means it could not
                // be read.
                msg.extra = data["extra"];
            } catch {
                msg.extra = null;
            }
            popups.Add(msg);

        } catch(System.Exception e) {
            Debug.Log("Parse One Pop Up msg failed");
            Debug.Log(e.Message);
        }
    }
}
