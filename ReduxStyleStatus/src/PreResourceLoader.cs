/*
 * Decides whether the two asset bundles the game needs must be downloaded, then fetches them.
 * CheckNewResource starts CheckRoutine on GameController's runner, which reads hashes, CRCs, URLs
 * and sizes from the resource endpoint and tries to load matching bundles from StreamingAssets.
 * CheckRoutine then sets fetchMetaFinish and fetchMetaResult for a caller that polls them.
 * DownloadRoutine asks for confirmation on mobile data, loads the res bundle and then the equip
 * bundle through Unity's cache, and reports the outcome through callbacks. Progress and speed go
 * to __res_download_ui, which has to be assigned before a download starts.
 */
using System;
using System.Collections;
using System.IO;
using LitJson;
using SmartHTTP;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Hash128 = UnityEngine.Hash128;

class PreResourceLoader
{
    /// <summary>
    /// Per-bundle metadata, filled by CheckRoutine. Sizes are treated as megabytes: LoadResource
    /// multiplies them by 1024 * 1024, and the mobile-data prompt shows their sum.
    /// </summary>
    string hashScene = "";
    string urlScene = "";
    float SizeScene = 1000;

    string hashRes = "";
    string urlRes = "";
    float SizeRes = 1000;

    string hashEquip = "";
    string urlEquip = "";
    float SizeEquip = 1000;
    /// <summary>
    /// Real time of the first progress report that passes the 1% filter. It stays -1 until
    /// EquipmentLoadingCallback sets it once, and speed is then measured from that moment.
    /// </summary>
    float __real_time_last_bytes_check = -1;

    uint CRCScene;
    uint CRCRes;
    uint CRCEquip;

    /// <summary>
    /// Set by the metadata request's error callback. DownloadRoutine declares a local variable with
    /// the same name.
    /// </summary>
    private bool ShouldQuit;

    /// <summary>
    /// Polled by the caller. fetchMetaFinish marks the end of CheckRoutine, and fetchMetaResult
    /// says whether any bundle still needs downloading.
    /// </summary>
    public bool fetchMetaFinish = false;
    public bool fetchMetaResult = false;

    public void CheckNewResource()
    {
        // Runs on GameController.manager, so the check is not tied to the lifetime of the calling
        // component.
        GameController.manager.StartCoroutine(CheckRoutine());
    }


    IEnumerator CheckRoutine()
    {
        // When both bundles are already in memory, no request is made and fetchMetaResult is
        // false.
        if (ResourceLoader.bundle != null && ResourceLoader.equip != null)
        {
            Debug.Log("Already Load locally, no need fetch meta");
            fetchMetaFinish = true;
            fetchMetaResult = false;
            yield break;
        }

        string metaUrl = NetworkController.manager.HttpReqUrl + "/api/v1/match/resource";
        yield return GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(metaUrl, GameController.manager.serverToken, (data) =>
            {
                Debug.LogError(data.ToJson());
                // Only the pc entry is read. A missing scene entry is tolerated, but the res and
                // equip lines sit outside any try, so a missing key there throws out of this
                // callback.
                var pad = data["pc"];
                try
                {
                    hashScene = (string) pad["scene"]["hash"];
                    CRCScene = uint.Parse((string) pad["scene"]["crc"]);
                    urlScene = (string) pad["scene"]["url"];
                }
                catch
                {
                }

                // A missing size falls back to 100, not to the field's initial 1000.
                try
                {
                    SizeScene = (float) (float) pad["scene"]["size"];
                }
                catch
                {
                    SizeScene = 100;
                }

                hashRes = (string) pad["res"]["hash"];
                CRCRes = uint.Parse((string) pad["res"]["crc"]);
                urlRes = (string) pad["res"]["url"];

                try
                {
                    SizeRes = (float) (float) pad["res"]["size"];
                }
                catch
                {
                    SizeRes = 100;
                }

                hashEquip = (string) pad["equip"]["hash"];
                CRCEquip = uint.Parse((string) pad["equip"]["crc"]);
                urlEquip = (string) pad["equip"]["url"];
                try
                {
                    SizeEquip = (float) (float) pad["equip"]["size"];
                }
                catch
                {
                    SizeEquip = 100;
                }
            },
            code => { ShouldQuit = true;GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_253"), delegate{Application.Quit(); },null); }, null));
        // After a failed request, the alert shown by the error callback quits only when confirmed.
        // Either way, this routine reports finished with nothing to download.
        if (ShouldQuit)
        {
            fetchMetaFinish = true;
            fetchMetaResult = false;
            yield break;
        }

        // Must run after the metadata arrives, because it compares the local config hashes with
        // hashRes and hashEquip.
        LoadLocalResource();
        // A download is needed when either bundle is neither in Unity's cache for its URL and hash
        // nor already loaded in memory.
        if ((!Caching.IsVersionCached(urlRes, Hash128.Parse(hashRes)) && ResourceLoader.bundle == null) ||
            (!Caching.IsVersionCached(urlEquip, Hash128.Parse(hashEquip)) && ResourceLoader.equip == null))
        {
            fetchMetaFinish = true;
            fetchMetaResult = true; // need to download assets
        }
        else
        {
            fetchMetaFinish = true;
            fetchMetaResult = false; // no need to download assets
        }
    }

    /// <summary>
    /// Reads StreamingAssets/config.json and loads res or equip from StreamingAssets only when its
    /// recorded hash equals the server's. Without the file, nothing is loaded.
    /// </summary>
    void LoadLocalResource()
    {
        string configpath = Application.streamingAssetsPath + "/config.json";
        if (File.Exists(configpath))
        {
            var jd = LitJson.JsonMapper.ToObject(File.ReadAllText(configpath));
            var local_res = (string) jd["res"];
            var local_equip = (string) jd["equip"];
            if (local_res == hashRes)
            {
                ResourceLoader.bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/res");
            }

            if (local_equip == hashEquip)
            {
                ResourceLoader.equip = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/equip");
            }
        }
    }

    /// <summary>
    /// Returns success at once when all three URLs are empty. If a bundle is missing, it first
    /// waits for a network decision: on LAN or with no reachability it proceeds, and on carrier
    /// data it shows the total size and waits for OK or Quit. Bundles then load in order, res
    /// before equip.
    /// </summary>
    public IEnumerator DownloadRoutine(Util.NoneParamFunction succ, Util.NoneParamFunction fail)
    {
        if (urlScene == "" && urlRes == "" && urlEquip == "")
        {
            Debug.Log("No Need To Load Resource From Web");
            succ();
            yield break;
        }

        bool dialogEnd = false;
        bool ShouldQuit = false;
        if ((!Caching.IsVersionCached(urlRes, Hash128.Parse(hashRes)) && ResourceLoader.bundle == null) ||
            (!Caching.IsVersionCached(urlEquip, Hash128.Parse(hashEquip)) && ResourceLoader.equip == null))
        {
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                dialogEnd = true;
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                // For example, if res is 120 and equip is 35.5 and neither is cached, the prompt
                // shows "155.5".
                float needDownloadSize = GetTotalSize();
                GameController.manager.infoConfirmAlert.ShowWithText(
                    string.Format(I18N.manager.GetText("BLS_852"), needDownloadSize.ToString("0.0")),
                    delegate
                    {
                        dialogEnd = true;
                    },
                    delegate
                    {
                        dialogEnd = true;
                        ShouldQuit = true;
                    }
                    , I18N.manager.GetText("OK"), I18N.manager.GetText("Quit")
                );
            }
            else
            {
                dialogEnd = true;
            }

            yield return new WaitUntil(() => { return dialogEnd; });
        }

        if (ShouldQuit)
        {
            Application.Quit();
            yield break;
        }

        // A child LoadResource ends the same way on success and on failure, so this flag is what
        // lets the routine stop after the first failure without calling succ.
        bool loadFailed = false;
        Util.NoneParamFunction onFail = delegate
        {
            loadFailed = true;
            fail();
        };
        yield return GameController.manager.StartCoroutine(LoadResource(0, urlRes, hashRes, CRCRes, SizeRes, onFail));
        if (loadFailed)
            yield break;
        yield return GameController.manager.StartCoroutine(LoadResource(1, urlEquip, hashEquip, CRCEquip, SizeEquip, onFail));
        if (loadFailed)
            yield break;

        Debug.Log(ResourceLoader.bundle);

        succ();
    }

    /// <summary>
    /// Sums the megabyte sizes of bundles that are neither cached nor loaded, using the same test
    /// as the download decision.
    /// </summary>
    float GetTotalSize()
    {
        float size = 0;
        if (!Caching.IsVersionCached(urlRes, Hash128.Parse(hashRes)) && ResourceLoader.bundle == null)
        {
            size += SizeRes;
        }

        if (!Caching.IsVersionCached(urlEquip, Hash128.Parse(hashEquip)) && ResourceLoader.equip == null)
        {
            size += SizeEquip;
        }

        return size;
    }

    /// <summary>
    /// i picks the slot: 0 is ResourceLoader.bundle and any other value is ResourceLoader.equip. An
    /// already loaded bundle is skipped. Otherwise the bundle is requested through Unity's cache
    /// with hash and CRC and polled every frame, failing when downloadProgress stays roughly
    /// unchanged for more than 10 * 1000 GetTime units.
    /// </summary>
    IEnumerator LoadResource(int i, string url, string hash, uint crc, float size, Util.NoneParamFunction fail)
    {
        var bundle = i == 0 ? ResourceLoader.bundle : ResourceLoader.equip;
        if (bundle == null)
        {
            Debug.Log("Try to Load From Web");
            float lastProgress = -1f;
            UnityWebRequest _req = UnityWebRequestAssetBundle.GetAssetBundle(url, Hash128.Parse(hash), crc);
            _req.SendWebRequest();
            long lastTime = NetManager.GetTime();
            while (!_req.isDone)
            {
                if (Mathf.Approximately(lastProgress, _req.downloadProgress))
                {
                    if (NetManager.GetTime() - lastTime > 10 * 1000)
                    {
                        fail();
                        yield break;
                    }
                }
                else
                {
                    lastProgress = _req.downloadProgress;
                    lastTime = NetManager.GetTime();
                }

                // size is in megabytes, so 35.5 becomes 37224448 bytes for the speed estimate.
                EquipmentLoadingCallback(_req.downloadProgress, size * 1024 * 1024,
                    true);
                yield return null;
            }

            // GetContent can throw on a failed request. The exception is only logged, and the null
            // check below turns it into a call to fail.
            try
            {
                bundle = DownloadHandlerAssetBundle.GetContent(_req);
                if (i == 0)
                    ResourceLoader.bundle = bundle;
                else
                    ResourceLoader.equip = bundle;
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }

            if (bundle == null)
            {
                Debug.Log("LoadRemoteFailed...");
                fail();
                yield break;
            }
        }
    }

    /// <summary>
    /// Assigned by the caller before DownloadRoutine runs, and EquipmentLoadingCallback writes to
    /// it without a null check.
    /// </summary>
    public ResourceDownloadCtrl __res_download_ui;

    float __last_download_progress;

    /// <summary>
    /// Takes progress p from 0 to 1. Reports below 1% are dropped, so the panel's first update
    /// comes only after some data has arrived.
    /// </summary>
    private void EquipmentLoadingCallback(float p, float totalBytes, bool is_downloading)
    {
        if (p < 0.01f)
            return;

        if (is_downloading)
        {
            float time = Time.realtimeSinceStartup;
            float downloadSpeed = 0;
            try
            {
                // Speed in KB/s is progress gained times total bytes, over the seconds elapsed,
                // divided by 1024. For example, p 0.5 from 0 with a 10 MB total after 5 s gives
                // 5242880/5/1024 = 1024.
                downloadSpeed = ((p - __last_download_progress) * totalBytes) / (time - __real_time_last_bytes_check);
                downloadSpeed /= 1024;
            }
            catch
            {
            }

            // On the first report, the start time is recorded and the speed is shown as 0.
            if (__real_time_last_bytes_check < 0)
            {
                downloadSpeed = 0;
                __real_time_last_bytes_check = time;
            }

            // Above 1024 KB/s the speed is shown in M/s, so 2048 gives "2.0M/s"; otherwise it is
            // shown in K/s.
            if (downloadSpeed > 1024)
            {
                __res_download_ui.SetProgress(p, I18N.manager.GetText("BLS_260"), (downloadSpeed / 1024).ToString("0.0") + "M/s");
            }
            else
                __res_download_ui.SetProgress(p, I18N.manager.GetText("BLS_260"), downloadSpeed.ToString("0.0") + "K/s");
        }
        else
        {
            // This branch uses a different label with no speed. LoadResource always passes true.
            __res_download_ui.SetProgress(p, I18N.manager.GetText("BLS_261"), "");
        }
    }
}
