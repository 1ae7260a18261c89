/*
 * Wraps a UnityWebRequest as an IEnumerator for coroutine use: it sends once, waits until done,
 * then parses a JSON envelope and dispatches to success or failure callbacks. GET and POST build
 * requests with common headers. GET can also serve a per-URL cached response, but only for URLs
 * registered through SetupHTTPCache. The status field drives the flow (0 created, 1 started, 2
 * finished): doWork moves 0 to 1, and the request is sent on the first MoveNext after that. When
 * finished, it decrements the optional manager's worker count and disposes the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

namespace SmartHTTP
{
    public class SmartHTTP : IEnumerator
    {
        /// <summary>
        /// While true, GET and POST return null instead of a request, so callers must handle a null
        /// result.
        /// </summary>
        public static bool __ENCOUNTER_FATAL_ERROR = false;

        public delegate void SMART_HTTP_ON_FAIL(long code);

        public delegate void SMART_HTTP_ON_SUCC(JsonData data);

        /// <summary>
        /// Shared by all requests and keyed by URL. A key with a null value marks the URL as
        /// cacheable but not yet fetched; a non-null value is served from memory.
        /// </summary>
        public static Dictionary<string,JsonData> getCaches = new Dictionary<string, JsonData>();
        private AsyncOperation operation;
        private SMART_HTTP_ON_FAIL on_fail;
        /// <summary>
        /// on_fail receives the HTTP status or -1. on_fail_inner receives the envelope's own code
        /// when HTTP succeeded but that code is not 200.
        /// </summary>
        private SMART_HTTP_ON_FAIL on_fail_inner;
        private SMART_HTTP_ON_SUCC on_succ;

        private UnityWebRequest request;
        private int status;
        private SmartHTTPManager theManager;

        /// <summary>
        /// Only moves a new request from 0 to 1; calling it on a started or finished request
        /// changes nothing. Returns this so it can be chained.
        /// </summary>
        public SmartHTTP doWork()
        {
            if (status == 0)
                status = 1;
            return this;
        }

        public void SetManager(SmartHTTPManager man)
        {
            theManager = man;
        }

        /* Constructor */
        public SmartHTTP(string url, string method, SMART_HTTP_ON_SUCC on_succ, SMART_HTTP_ON_FAIL on_fail,
            SMART_HTTP_ON_FAIL on_fail_inner, string server_token, byte[] body)
        {
            status = 0;

            request = new UnityWebRequest(url, method);
            request.timeout = 30;
            operation = null;

            /* Setup body if it's a POST method */

            if (method == "POST")
            {
                UploadHandler uploadHandle = new UploadHandlerRaw(body);
                uploadHandle.contentType = "application/json";

                // Disabled so the body is sent without waiting for a 100-continue reply.
                request.useHttpContinue = false;
                request.uploadHandler = uploadHandle;
            }

            // A present token is logged as "***"; a null or empty token is logged as it is.
            string loggedToken = string.IsNullOrEmpty(server_token) ? server_token : "***";

            // If reading the device model throws, the same line is logged with "Unknown" as the
            // platform.
            try
            {
                Debug.Log("URL：" + url +
                          "\r\nMethod：" + method +
                          "\r\nAuthorization：" + loggedToken +
                          "\r\nLanguage：" + I18N.manager.currentLang +
                          "\r\nVersion：" + Application.version +
                          "\r\nPlatform：" + SystemInfo.deviceModel + "/" + Util.GetPlatformID() +
                          "\r\nNid："+ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.LoginReducer>().GetCurrentStatus().lastLogNid);
            }
            catch (Exception e)
            {
                Debug.Log("URL：" + url +
                          "\r\nMethod：" + method +
                          "\r\nAuthorization：" + loggedToken +
                          "\r\nLanguage：" + I18N.manager.currentLang +
                          "\r\nVersion：" + Application.version +
                          "\r\nPlatform：Unknown" + "/" + Util.GetPlatformID()+
                        "\r\nNid："+ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.LoginReducer>().GetCurrentStatus().lastLogNid);
            }


            request.SetRequestHeader("Language", I18N.manager.currentLang);
            request.SetRequestHeader("Version", Application.version);
            try
            {
                request.SetRequestHeader("Platform", SystemInfo.deviceModel + "/" + Util.GetPlatformID());
            }
            catch (Exception e)
            {
                request.SetRequestHeader("Platform", "Unknown /" + Util.GetPlatformID());
            }

            request.SetRequestHeader("DeviceId", UUIDHelper.GetDeviceUUID());
            request.SetRequestHeader("SessionId", UUIDHelper.GetSessionUUID());

            request.SetRequestHeader("Content-type", "application/json");
            // The Nid header comes from the login reducer, so GameStatusManager must have that
            // reducer before any request is built.
            request.SetRequestHeader("Nid", ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.LoginReducer>().GetCurrentStatus().lastLogNid.ToString());

            // The Authorization header is added only when a non-empty token is given.
            if (!string.IsNullOrEmpty(server_token))
                request.SetRequestHeader("Authorization", server_token);

            request.downloadHandler = new DownloadHandlerBuffer();

            this.on_succ = on_succ;

            this.on_fail = on_fail;

            this.on_fail_inner = on_fail_inner;
        }

        /// <summary>
        /// Failures are handled in two tiers. A transport error or non-200 HTTP status is reported
        /// and passed to on_fail with the status code. Otherwise the body must be a JSON envelope.
        /// With code 200, its "data" goes to on_succ; any other code goes to on_fail_inner, e.g. a
        /// body of {"code":401} calls on_fail_inner(401). Parse errors, a missing or non-int
        /// "code", and exceptions thrown by on_succ are all caught and end in on_fail(-1).
        /// </summary>
        private void process_request()
        {
            if (request.isNetworkError || request.responseCode != 200L)
            {
                Debug.LogError("HTTP responsed with non-200 code or is error, isError : " + request.isNetworkError +
                               " code: " + request.responseCode);

                // The request body goes into the report only when there is an upload handler
                // (POST). GET reports an empty body.
                if (request.uploadHandler != null)
                {
                    ErrorReporter.SendReport(request.url,
                        request.method,
                        "Response is Error or response code is non-200",
                        Encoding.UTF8.GetString(request.uploadHandler.data));
                }
                else
                {
                    ErrorReporter.SendReport(request.url,
                        request.method,
                        "Response is Error or response code is non-200",
                        "");
                }


                on_fail(request.responseCode);

                return;
            }

            try
            {
                byte[] __content = request.downloadHandler.data;

                JsonData __data = JsonMapper.ToObject(Encoding.UTF8.GetString(__content));

                int code = (int) __data["code"];
                if (code == 200)
                {
                    JsonData sub_data = __data["data"];
                    on_succ(sub_data);
                }
                else
                {
                    on_fail_inner(code);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                if (request.uploadHandler != null)
                {
                    ErrorReporter.SendReport(request.url,
                        request.method,
                        ex.StackTrace,
                        Encoding.UTF8.GetString(request.uploadHandler.data));
                }
                else
                {
                    ErrorReporter.SendReport(request.url,
                        request.method,
                        ex.StackTrace,
                        "");
                }

                on_fail(-1);
            }
        }

        /// <summary>
        /// Called by MoveNext once the response has been processed.
        /// </summary>
        public void Close()
        {
            /* Dispose the request */
            if (request != null)
                request.Dispose();
        }

        #region Implement

        public object Current
        {
            get { return request; }
        }

        public void Reset()
        {
        } 

        /// <summary>
        /// A request that never had doWork stays at status 0 and keeps returning true without
        /// sending; the short-circuit keeps the null operation from being read. While the send is
        /// pending it returns true. On completion it processes the response exactly once, then
        /// returns false.
        /// </summary>
        public bool MoveNext()
        {
            if (status == 1 && operation == null)
                operation = request.Send();

            if (status == 0 || !operation.isDone)
                return true;

            if (status == 2)
                return false;

            // Set before the callbacks, so any later MoveNext hits the check above and returns
            // false instead of processing twice.
            status = 2;

            process_request();

            // This class only decrements the count and never increments it.
            if (theManager != null)
                theManager.DecreaseWorkerCount();

            Close();

            return false;
        }

        #endregion

        /// <summary>
        /// Delivers a cached response through the same enumerator interface. The first MoveNext
        /// calls succ synchronously and ends. An exception from succ is reported as a GET with the
        /// cached JSON as the body, followed by on_fail(-1).
        /// </summary>
        public class SimpleReturnJsonEnumerator : IEnumerator
        {
            private SMART_HTTP_ON_FAIL on_fail;
            private SMART_HTTP_ON_SUCC succ;
            private JsonData data;
            private string url;

            public SimpleReturnJsonEnumerator(string url, JsonData data, SMART_HTTP_ON_SUCC succ,
                SMART_HTTP_ON_FAIL on_fail)
            {
                this.succ = succ;
                this.on_fail = on_fail;
                this.data = data;
                this.url = url;
            }

            private void process()
            {
                try
                {
                    succ(data);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    ErrorReporter.SendReport(url,
                        "GET",
                        ex.StackTrace,
                        data.ToJson());

                    on_fail(-1);
                }
            }

            object IEnumerator.Current
            {
                get { return null; }
            }

            bool IEnumerator.MoveNext()
            {
                process();
                return false;
            }

            void IEnumerator.Reset()
            {
            }
        }

        /// <summary>
        /// Removes both the registrations and the stored data, so later GETs go to the network and
        /// are not cached.
        /// </summary>
        public static void ClearHTTPCaches()
        {
            getCaches.Clear();
        }

        /// <summary>
        /// Registers the URL as cacheable and discards any stored value, so the next GET fetches
        /// and stores a fresh response.
        /// </summary>
        public static void SetupHTTPCache(string url)
        {
            getCaches[url] = null;
        }

        public static IEnumerator GET(string url, string server_token, SMART_HTTP_ON_SUCC on_succ,
            SMART_HTTP_ON_FAIL on_fail, SMART_HTTP_ON_FAIL on_fail_inner = null)
        {
            if (__ENCOUNTER_FATAL_ERROR == true)
                return null;

            if (on_fail_inner == null)
                on_fail_inner = on_fail;

            if(getCaches.ContainsKey(url))
            {
                JsonData cache = getCaches[url];
                // A registered URL with no stored data yet falls through to a network request.
                if (cache != null)
                    return new SimpleReturnJsonEnumerator(url , cache, on_succ, on_fail);
            }

            SmartHTTP result = new SmartHTTP(url, "GET", (d) =>
            {
                // The response is stored only if the URL is still registered, so a ClearHTTPCaches
                // during the request prevents it from being cached.
                if(getCaches.ContainsKey(url))
                {
                    getCaches[url] = d;
                }

                on_succ(d);
            }, on_fail, on_fail_inner, server_token, null);
            return result.doWork();
        }

        /// <summary>
        /// POST never uses the cache. It returns the SmartHTTP itself, so the caller can attach a
        /// manager or close it.
        /// </summary>
        public static SmartHTTP POST(string url, string server_token, byte[] body, SMART_HTTP_ON_SUCC on_succ,
            SMART_HTTP_ON_FAIL on_fail, SMART_HTTP_ON_FAIL on_fail_inner = null)
        {
            if (__ENCOUNTER_FATAL_ERROR == true)
                return null;

            if (on_fail_inner == null)
                on_fail_inner = on_fail;

            SmartHTTP result = new SmartHTTP(url, "POST", on_succ, on_fail, on_fail_inner, server_token, body);
            return result.doWork();
        }
    }
}
