/*
 * Runs the steps before login in a Unity scene. On start it creates an apk folder under persistent
 * data and wires the quit buttons. It then hides both dialogs, starts a PreResourceLoader, waits
 * for its metadata and bundle downloads, deletes leftover .apk files and finally reveals the login
 * window. SendRequest can query a maintenance endpoint and then either show the maintenance
 * dialog, fill the update dialog from the response, or fall through to the same resource step.
 * Download fetches an Android package, using a HEAD request for its length and a ranged GET that
 * resumes a partial file, and hands the finished file to StartUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SmartHTTP;
using SYVOVIO;
using Utils;

public class BeforeLoginCheck : MonoBehaviour
{
    public GameObject updateDialog;
    public GameObject maintainDialog;
    /// <summary>
    /// Resource download panel. Its visibility drives the button polling in ActiveInHierarchy, and
    /// CheckNew hands it to the loader as its progress UI.
    /// </summary>
    public ResourceDownloadCtrl ctrl;
    public GameObject loginWindow;
    public CanvasGroup loginWindowCg;

    [Header("UpDatePanel")]
    public Button updateStart;
    public Button quitBtn;

    public Text suggestText;
    public Text updateTitleText;
    public Text updateContentText;
    
    [Header("MaintainPanel")]
    public Button maintainQuitBtn;
    public Text maintainTitleText;
    public Text maintainContent;
    
    /// <summary>
    /// Filled only by an "update" response in SendRequest. Download reads android_url and names the
    /// local file after android_version, so version "1.2.3" gives 1.2.3.apk.
    /// </summary>
    private string android_url;
    private string ios_url;
    private string android_version;
    
    /// <summary>
    /// Set in Start, so ClearOldApk and Download rely on Start having run first.
    /// </summary>
    private string folderPath;

    void ShowMaintainPage()
    {
        maintainDialog.SetActive(true);
        updateDialog.SetActive(false);
    }
    
    void ShowUpdatePage()
    {
        maintainDialog.SetActive(false);
        
        updateDialog.SetActive(true);
    }
    
    void Start()
    {
        // The folder must exist before ProceedToNextStep runs, because ClearOldApk calls
        // Directory.GetFiles on it, and that call throws for a missing directory.
        folderPath = Path.Combine(Application.persistentDataPath, "apk");
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        quitBtn.onClick.AddListener(() =>
        {
            Application.Quit();
        });
        maintainQuitBtn.onClick.AddListener(() =>
        {
            Application.Quit();
        });
        updateStart.onClick.AddListener(() =>
        {
        });



        // Hides both dialogs and begins the resource check at once.
        ProceedToNextStep();
        // This polling loop never ends on its own; it stops when OnDestroy stops this component's
        // coroutines.
        StartCoroutine(ActiveInHierarchy());
    }
    
    /// <summary>
    /// Every 0.1 s of real time, unaffected by Time.timeScale, this hides the update and quit
    /// buttons while the download panel is active in the hierarchy and shows them otherwise.
    /// </summary>
    IEnumerator ActiveInHierarchy()
    {
         while (true)
         {
             if (ctrl.gameObject.activeInHierarchy)
             {
                 updateStart.gameObject.SetActiveFast(false);
                 quitBtn.gameObject.SetActiveFast(false);
             }
             else
             {
                 updateStart.gameObject.SetActiveFast(true);
                 quitBtn.gameObject.SetActiveFast(true);
             }

             yield return new WaitForSecondsRealtime(0.1f);
         }
    }

    /// <summary>
    /// Waits 0.1 s of scaled time, then GETs the maintenance endpoint with the server token. The
    /// response's type field picks the path: "maintain" fills and shows the maintenance dialog, and
    /// "update" fills the update dialog. Any other type, or a failure reported by error code,
    /// continues to ProceedToNextStep.
    /// </summary>
    IEnumerator SendRequest()
    {
        yield return new WaitForSeconds(0.1f);
        var url = NetworkController.manager.HttpReqUrl + "/api/v2/match/maintenance";
        yield return StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken,
            (data) =>
            {
                Debug.Log(data.ToJson());
                var title = (string)data["title"];
                var content = (string)data["content"];
                //维护
                if ((string)data["type"] == "maintain")
                {
                    maintainTitleText.text = title;
                    maintainContent.text = content;
                    ShowMaintainPage();
                    return;
                }

                //更新
                if ((string)data["type"] == "update")
                {
                    // updateInfo supplies the package version and the download URLs, which are
                    // kept in fields for Download.
                    var info = data["updateInfo"];
                    var version = (string)info["version"];
                    android_url = (string)info["android_url"];
                    android_version = version;
                    ios_url = (string)info["ios_url"];
                    var size = (int)info["size"];
                    updateTitleText.text = I18N.manager.GetText("BLS_75") + version + I18N.manager.GetText("BLS_843");
                    updateContentText.text = content;
                    // size is an int compared against 1024 and labeled in megabytes: 500 gives
                    // "500M", 1536 gives 1536/1024 = "1.5G", and 2048 gives "2.0G".
                    suggestText.text = size < 1024f ? I18N.manager.GetText("BLS_844") + size + "M" : I18N.manager.GetText("BLS_844") + (size/1024f).ToString("0.0") + "G";
                    ShowUpdatePage();
                    // On a local area network the update button's click handlers are raised
                    // without any user press. On other connections the user has to press the
                    // button.
                    if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                    {
                       updateStart.onClick.Invoke();
                    }
                   
                    return;
                }

                // Reached only when the type is neither "maintain" nor "update".
                ProceedToNextStep();
            }, (code) =>
            {
                ProceedToNextStep();
                Debug.Log("Server Maintain status: " + code);
            }));
    }

    /// <summary>
    /// Creates a fresh PreResourceLoader and starts its metadata fetch, and CheckNew then waits on
    /// it. ClearOldApk runs in this same call, after CheckNew has suspended at its first wait.
    /// </summary>
    void ProceedToNextStep()
    {
        updateDialog.gameObject.SetActive(false);
        maintainDialog.gameObject.SetActive(false);
        PreResourceLoader loader = new PreResourceLoader();
        loader.CheckNewResource();
        StartCoroutine(CheckNew(loader));
        ClearOldApk();
    }

    /// <summary>
    /// Waits for the loader to set fetchMetaFinish, then attaches the download panel so the loader
    /// can report progress. The panel is shown at zero progress only when fetchMetaResult says a
    /// bundle is missing. The success callback hides the panel. The failure callback hides it and
    /// shows an alert whose confirm quits. ProceedToLogin runs once DownloadRoutine ends, whether
    /// it succeeded or failed.
    /// </summary>
    IEnumerator CheckNew(PreResourceLoader loader)
    {
        // wait fetch meta data
        yield return new WaitUntil(() =>
        {
            return loader.fetchMetaFinish;
        });
        loader.__res_download_ui = ctrl;
        if (loader.fetchMetaResult)//don't show download res UI when no resource needs to download
        {
            ctrl.gameObject.SetActive(true);
            ctrl.SetProgress(0, "", "");
        }
        yield return StartCoroutine(loader.DownloadRoutine(delegate
        {
            Debug.Log("Res Loaded");
            loader.__res_download_ui.gameObject.SetActive(false);
        }, delegate
        {
            loader.__res_download_ui.gameObject.SetActive(false);
            GameController.manager.infoConfirmAlert.ShowWithText(
                I18N.manager.GetText("BLS_253"), delegate { Application.Quit(); }, null);
        }));
        
        ProceedToLogin();
    }

    /// <summary>
    /// Activates the login window fully transparent and non-interactive, then passes a callback to
    /// LoginWindowComponent.SendServerRequest. That callback starts three independent GETs (boot
    /// config, announcements, rolling notices) and makes the window visible and interactive
    /// straight away.
    /// </summary>
    void ProceedToLogin()
    {
        updateDialog.gameObject.SetActive(false);
        maintainDialog.gameObject.SetActive(false);
        loginWindow.gameObject.SetActive(true);
        loginWindowCg.alpha = 0;
        loginWindowCg.interactable = false;
        loginWindow.GetComponent<LoginWindowComponent>().SendServerRequest(false, () =>
        {
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/config/boot",
                GameController.manager.serverToken, (data) =>
                {
                    // A missing boot_image or pc key only skips setting IntroUI.afterVideoUrl; the
                    // country list below is still processed.
                    try
                    {
                        IntroUI.afterVideoUrl = (string) data["boot_image"]["pc"];
                    }
                    catch (Exception e)
                    {
                        //ignore
                    }

                    // Each country entry is appended to the shared Util.mobileAddressList. After
                    // every append, the whole list is reformatted as "prefix(country)" and both
                    // dropdowns are rebuilt. They end up listing every entry in that list,
                    // including any it already held before this response.
                    for (int i = 0; i < data["mobile_message_support_countries"].Count; i++)
                    {
                        JsonData json = data["mobile_message_support_countries"][i];
                        MobileAddress mobileAddress = new MobileAddress();
                        mobileAddress.prefix = (string) json["tac"];
                        mobileAddress.country = (string) json["country"];
                        mobileAddress.length = (uint) (long) json["length"];
                        Util.mobileAddressList.Add(mobileAddress);
                        List<string> stringList = new List<string>();
                        for (int j = 0; j < Util.mobileAddressList.Count; j++)
                        {
                            string str = Util.mobileAddressList[j].prefix + "(" + Util.mobileAddressList[j].country +
                                         ")";
                            stringList.Add(str);
                        }

                        loginWindowCg.GetComponent<LoginWindowComponent>().registerDropDown.ClearOptions();
                        loginWindowCg.GetComponent<LoginWindowComponent>().registerDropDown.AddOptions(stringList);
                        loginWindowCg.GetComponent<LoginWindowComponent>().findDropDown.ClearOptions();
                        loginWindowCg.GetComponent<LoginWindowComponent>().findDropDown.AddOptions(stringList);
                    }
                }, (code) => { Debug.Log("code : " + code); }));
            // the announcements the login window shows, and the rolling notices
            CSMessageMan csMsgMan = GameController.manager.csMsgMan;
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + csMsgMan.post_url,
                GameController.manager.serverToken, (data) => { csMsgMan.ParseAnnouncement(data); }, (code) => { Debug.Log("code : " + code); }));
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + csMsgMan.roll_url,
                GameController.manager.serverToken, (data) => { csMsgMan.ParseRollingMsg(data); }, (code) => { Debug.Log("code : " + code); }));

            // These lines run as soon as the GETs are started, not when they complete.
            loginWindowCg.interactable = true;
            loginWindowCg.alpha = 1;
            DOTween.To(()=> loginWindowCg.alpha, a => loginWindowCg.alpha = a, 1f, 0.5f);
            return true;
        });
    }
    
    /// <summary>
    /// Tries every *.apk in folderPath. A file that fails to delete is skipped silently, and the
    /// remaining files are still tried.
    /// </summary>
    void ClearOldApk()
    {
        string[] oldFiles = Directory.GetFiles(folderPath, "*.apk");
        foreach (string file in oldFiles)
        {
            try
            {
                File.Delete(file);
            }
            catch { }
        }
    }

    /// <summary>
    /// Only coroutines started on this component stop here. CheckRoutine runs on
    /// GameController.manager and is not affected.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
    }
    
    /// <summary>
    /// Sends a HEAD request for the package's Content-Length, then downloads it into folderPath as
    /// &lt;version&gt;.apk. A missing or unparsable length gives size 0, and that or an empty file
    /// name shows the retry alert: confirm restarts Download, cancel quits.
    /// </summary>
    IEnumerator Download()
    {
        var fileName = android_version + ".apk";
        Debug.Log(android_url);
        UnityWebRequest webReq = UnityWebRequest.Head(android_url);

        yield return webReq.SendWebRequest();

        long size = 0;
        try
        {
            size = long.Parse(webReq.GetResponseHeader("Content-Length"));
        }
        catch (Exception e)
        {
            size = 0;
        }

        webReq.Dispose();
        webReq = null;

        if (size == 0 || fileName == "")
        {
            ctrl.SetProgressMiddle(1, I18N.manager.GetText("BLS_254"));
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_255"),
                () => { StartCoroutine(Download()); }, () => { Application.Quit(); });
            yield break;
        }

        var filePath = Path.Combine(folderPath, fileName);
        // An existing file shorter than the remote size is appended to, and the request resumes
        // from its length. A file at or beyond the remote size is overwritten from byte 0. For
        // example, with size 1000 a 400-byte file gives Append and Range bytes=400-999, while a
        // 1000-byte file gives Create and bytes=0-999.
        FileMode mode = FileMode.Create;
        long fileSize = 0;
        if (File.Exists(filePath))
        {
            mode = FileMode.Append;
            fileSize = new FileInfo(filePath).Length;
            if (fileSize >= size)
            {
                mode = FileMode.Create;
                fileSize = 0;
            }
        }
        else
        {
            mode = FileMode.Create;
            fileSize = 0;
        }

        // curDataSize holds the last byte count seen, starting at the resume offset.
        // lastCheckReceiveTime records when that count last changed, in NetManager.GetTime units,
        // and is compared against 10 * 1000 below.
        long curDataSize = fileSize;
        long lastCheckReceiveTime = NetManager.GetTime();
        using (FileStream stream = new FileStream(filePath, mode))
        {
            using (webReq = new UnityWebRequest(android_url, "GET"))
            {
                webReq.SetRequestHeader("Range", "bytes=" + fileSize + "-" + (size - 1).ToString());
                var dh = new ResumableDownloadHandler();
                dh.Init(stream, size, fileSize);
                webReq.downloadHandler = dh;
                webReq.SendWebRequest();
                while (true)
                {
                    yield return new WaitForEndOfFrame();
                    if (curDataSize != dh.CurSize)
                    {
                        lastCheckReceiveTime = NetManager.GetTime();
                        curDataSize = dh.CurSize;
                        // Progress is CurSize / size rounded to two places, so 512 of 1024 bytes
                        // shows 0.5.
                        var hh = (double) dh.CurSize / (double) size;
                        hh = Math.Round(hh, 2);
                        ctrl.SetProgressMiddle((float) hh, I18N.manager.GetText("BLS_256"));
                    }
                    else
                    {
                        // If CurSize stays the same for more than 10 * 1000 GetTime units, the
                        // download is abandoned and the retry alert is shown.
                        if (NetManager.GetTime() - lastCheckReceiveTime > 10 * 1000)
                        {
                            ctrl.SetProgressMiddle(1, I18N.manager.GetText("BLS_254"));
                            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_255"),
                                () => { StartCoroutine(Download()); }, () => { Application.Quit(); });
                            dh.Dispose();
                            yield break;
                        }
                    }

                    if (webReq.isDone)
                    {
                        Debug.Log("...................................."+size.ToString() +".."+ curDataSize.ToString());
                        ctrl.SetProgressMiddle(1, I18N.manager.GetText("BLS_257"));
                        // Completion is judged by byte count against the HEAD size, not by the
                        // request result. A mismatch shows the retry alert and an exact match goes
                        // to install. An exception from StartUpdate is logged and shows its own
                        // retry alert.
                        if (curDataSize != size)
                        {
                            ctrl.SetProgressMiddle(1, I18N.manager.GetText("BLS_254"));
                            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_255"), () => { StartCoroutine(Download()); },
                                () => { Application.Quit(); });
                        }
                        else
                        {
                            try
                            {
                                StartUpdate(filePath);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                                ctrl.SetProgressMiddle(1, I18N.manager.GetText("BLS_258"));
                                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_258"),
                                    () => { StartCoroutine(Download()); }, () => { Application.Quit(); });
                            }
                        }
                        
                        dh = null;
                        yield break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates an Android Java object by class name and calls its StartInstall with the file path.
    /// It then shows an alert whose confirm restarts Download and whose cancel quits.
    /// </summary>
    void StartUpdate(string fileUri)
    {
        var activity = new AndroidJavaObject("lanvevia.lorratia.com.autoupdate.Entry");
        activity.Call("StartInstall", fileUri);
        GameController.manager.infoConfirmAlert.ShowWithText(
               I18N.manager.GetText("BLS_259") , () => { StartCoroutine(Download()); }, () => { Application.Quit(); });
    }
    
}
