/*
 * Sends the game's requests to its HTTP server as Unity WWW coroutines started on
 * DataMgr.gameServer, and resolves the server's IP before that. Each request builder joins the
 * action with the device type, user id and password, language, version code, a time value and the
 * static game tag into one query-style string. It runs that string through Utility.EncryptDES with
 * DataMgr.httpCrpKey, URL-encodes the result and sends it as the actions parameter with a des
 * flag. Every reply goes through one pair of coroutines: failures go to
 * HttpHandler.handleHttpError with the action, and successful bodies go to
 * HttpHandler.handleHttpMessage. Callers therefore get results only through HttpHandler, never
 * from a return value.
 */
using UnityEngine;
using System.Collections;
using System;

public class HttpServer
{
    /// <summary>
    /// Sent as the game parameter of every request built here.
    /// </summary>
    public static string game = "tw";
    /// <summary>
    /// Base address for every GET and POST built here. While it is empty, the built address starts
    /// with "?".
    /// </summary>
    public static string url = string.Empty;
    public static string patchUrl = string.Empty;

    /// <summary>
    /// Sets the main host IP at once so requests can go out before the lookup coroutine finishes;
    /// the coroutine may replace it later.
    /// </summary>
    public static void requestMainIP()
    {
        DataMgr.gameServer.setIPAddress(DataMgr.mainHostIP);
        var fullUrl = "https://hosts.example/public/master/uni";
        DataMgr.gameServer.StartCoroutine(requestMainIPImpl(fullUrl));
    }

    private static IEnumerator requestMainIPImpl(string fullUrl)
    {
        var www = new WWW(fullUrl);
        yield return www;
        // On failure the fallback host IP is set again and nothing is saved.
        if (www.error != null)
        {
            Debug.Log("[requestMainIPImpl] error: " + www.error);
            DataMgr.gameServer.setIPAddress(DataMgr.mainHostIP);

            yield break;
        }
        Debug.Log("resolve host successfully.");
        // The whole response body, trimmed of surrounding whitespace, is taken as the IP; it is
        // both applied and passed to DataMgr.saveDNS.
        string ip = www.text.Trim();
        DataMgr.gameServer.setIPAddress(ip);
        DataMgr.saveDNS(ip);
    }

    public static void requestHttpsGet(string action)
    {
        // time is DateTime.Now.ToBinary(), a 64-bit value holding the local ticks and kind, so it
        // changes on every call.
        string requestString = (string.Format("{0}&device={1}&id={2}&pass={3}&cfgmd5={4}&lan={5}&ver={6}&time={7}&game={8}",
                                action,
                                DataMgr.gameServer.deviceType,
                                DataMgr.cfg.userID,
                                DataMgr.cfg.userPass,
                                DataMgr.serverConfigMd5,
                                DataMgr.lanName,
                                DataMgr.verCode,
                                System.DateTime.Now.ToBinary(),
                                game
                                ));
        // The whole field string is encrypted as one value, and URL encoding comes afterwards so
        // the encrypted text can travel in the query.
        requestString = Utility.EncryptDES(requestString, DataMgr.httpCrpKey);

        string fullUrl = string.Format("{0}?actions={1}&des={2}",
                                url,
                                Utility.urlEncode(requestString),
                                true);
        // The action name goes to the coroutine separately so that an error can be reported
        // against it.
        DataMgr.gameServer.StartCoroutine(requestHttpGetImpl(action, fullUrl));
    }

    private static bool ServerCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate cer, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors err)
    {
        Debug.Log("ServerCertificateValidationCallback : " + err.ToString());
        return err == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// Works like the overload above, except that the caller's data takes the place of the cfgmd5
    /// field.
    /// </summary>
    public static void requestHttpsGet(string action, string data)
    {
        string requestString = (string.Format("{0}&device={1}&id={2}&pass={3}&data={4}&lan={5}&ver={6}&time={7}&game={8}",
                                action,
                                DataMgr.gameServer.deviceType,
                                DataMgr.cfg.userID,
                                DataMgr.cfg.userPass,
                                data,
                                DataMgr.lanName,
                                DataMgr.verCode,
                                System.DateTime.Now.ToBinary(),
                                game
                                ));
        requestString = Utility.EncryptDES(requestString, DataMgr.httpCrpKey);

        string fullUrl = string.Format("{0}?actions={1}&des={2}",
                                url,
                                Utility.urlEncode(requestString),
                                true);
        DataMgr.gameServer.StartCoroutine(requestHttpGetImpl(action, fullUrl));
    }

    public static void requestHttpsPatchFile(string file)
    {
        // When patchUrl is still empty at the first patch request, it is filled from url and then
        // kept, so later changes to url no longer reach patch requests.
        if (string.IsNullOrEmpty(patchUrl)) patchUrl = url;

        string requestString = (string.Format("{0}&device={1}&id={2}&pass={3}&file={4}&lan={5}&ver={6}&time={7}&game={8}",
                                "patch",
                                DataMgr.gameServer.deviceType,
                                DataMgr.cfg.userID,
                                DataMgr.cfg.userPass,
                                file,
                                DataMgr.lanName,
                                DataMgr.verCode,
                                System.DateTime.Now.ToBinary(),
                                game));
        requestString = Utility.EncryptDES(requestString, DataMgr.httpCrpKey);

        string fullUrl = string.Format("{0}?actions={1}&des={2}",
                                patchUrl,
                                Utility.urlEncode(requestString),
                                true);

        // Errors for this request are reported under the action "patch".
        DataMgr.gameServer.StartCoroutine(requestHttpGetImpl("patch", fullUrl));
    }

    /// <summary>
    /// tmpl is formatted as a decimal integer, and errors are reported under the action "detail".
    /// </summary>
    public static void requestHttpsDetails(string type, int tmpl)
    {
        string requestString = (string.Format("{0}&device={1}&id={2}&pass={3}&type={4}&tmpl={5}&lan={6}&ver={7}&time={8}&game={9}",
                                "detail",
                                DataMgr.gameServer.deviceType,
                                DataMgr.cfg.userID,
                                DataMgr.cfg.userPass,
                                type,
                                tmpl,
                                DataMgr.lanName,
                                DataMgr.verCode,
                                System.DateTime.Now.ToBinary(),
                                game));
        requestString = Utility.EncryptDES(requestString, DataMgr.httpCrpKey);

        string fullUrl = string.Format("{0}?actions={1}&des={2}",
                                url,
                                Utility.urlEncode(requestString),
                                true);

        DataMgr.gameServer.StartCoroutine(requestHttpGetImpl("detail", fullUrl));
    }
    /// <summary>
    /// Unlike the GET builders, this one also sends DataMgr.cfg.userMail, and the encrypted string
    /// travels to url in a form body instead of the query string.
    /// </summary>
    public static void requestHttpPost(string action, string data)
    {
        string requestString = (string.Format("{0}&device={1}&id={2}&pass={3}&data={4}&mail={5}&lan={6}&ver={7}&time={8}&game={9}",
                                action,
                                DataMgr.gameServer.deviceType,
                                DataMgr.cfg.userID,
                                DataMgr.cfg.userPass,
                                data,
                                DataMgr.cfg.userMail,
                                DataMgr.lanName,
                                DataMgr.verCode,
                                System.DateTime.Now.ToBinary(),
                                game
                                ));
        requestString = Utility.EncryptDES(requestString, DataMgr.httpCrpKey);

        WWWForm form = new WWWForm();
        form.AddField("actions", Utility.urlEncode(requestString));
        // Sent here as the literal text "true", alongside the encoded actions field.
        form.AddField("des", "true");

        DataMgr.gameServer.StartCoroutine(requestHttpPostImpl(action, url, form));
    }

    static private IEnumerator requestHttpGetImpl(string action, string fullUrl)
    {
        WWW www = new WWW(fullUrl);
        yield return www;
        if (www.error != null)
        {
            HttpHandler.handleHttpError(action, www.error);
            Debug.Log("[requestHttpGetImpl] error: " + www.error);

            yield break;
        }

        // Only the body is passed on, so the handler has to tell replies apart by their content.
        HttpHandler.handleHttpMessage(www.text);
    }

    static private IEnumerator requestHttpPostImpl(string action, string fullUrl, WWWForm form)
    {
        // Passing a form makes WWW send a POST instead of a GET.
        WWW www = new WWW(fullUrl, form);
        yield return www;
        if (www.error != null)
        {
            HttpHandler.handleHttpError(action, www.error);
            Debug.Log("[requestHttpPostImpl] error: " + www.error);

            yield break;
        }

        HttpHandler.handleHttpMessage(www.text);
    }
}
