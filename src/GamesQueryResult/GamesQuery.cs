using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

using GamesQueryResult;

public class GamesQuery : MonoBehaviour {
    string internalGameID {
        get {
            return Application.identifier;
        }
    }
   
    public IEnumerator GET(string uri, System.Action<GamesQueryResult.Result> callback, System.Action<UnityWebRequest> customHeadersCallback = null)
    {
        UnityWebRequest request = UnityWebRequest.Get(uri);
        AddCustomHeaders(request);
        if(customHeadersCallback != null)
        {
            customHeadersCallback(request);
        }

        using (request)
        {
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                callback(new GamesQueryResult.Result(false, request.error));
            }
            else
            {
                callback(new GamesQueryResult.Result(true, request.downloadHandler.text));
            }

        }
     }

    public IEnumerator POST(string uri, string parameters, System.Action<GamesQueryResult.Result> callback = null, System.Action<UnityWebRequest> customHeadersCallback = null)
    {
        var request = new UnityWebRequest(uri);
        request.uploadHandler = new UploadHandlerRaw(new System.Text.UTF8Encoding().GetBytes(parameters));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.method = "POST";
        AddCustomHeaders(request);
        if(customHeadersCallback != null)
        {
            customHeadersCallback(request);
        }

        using (request)
        {        
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                if(callback != null)
                {
                    callback(new GamesQueryResult.Result(false, request.error));
                }                
            }
            else
            {
                if (callback != null)
                {
                    callback(new GamesQueryResult.Result(true, request.downloadHandler.text));
                }                
            }
        }
    }

    void AddCustomHeaders(UnityWebRequest request)
    {
        request.SetRequestHeader("Content-Type", "application/json");

        request.SetRequestHeader("X-App-Id", this.internalGameID);
        request.SetRequestHeader("X-App-Version", Application.version);
        request.SetRequestHeader("X-App-Version-Int", Build.BuildSettings.AppVersion.ToString());
        request.SetRequestHeader("X-Device-Type", GetDeviceType());
    }

    static string GetDeviceType()
    {
        #if UNITY_IOS && !UNITY_EDITOR
        return "ios";
        #else
        return "android";
        #endif
    }

}

namespace GamesQueryResult
{
    public class Result
    {
        public string responseString;
        public string errorString;
        public bool isSuccess;

        public Result(bool isSuccess, string resultString)
            {
                this.isSuccess = isSuccess;

                if (this.isSuccess)
                {
                    responseString = resultString;
                }
                else
                {
                    errorString = resultString;
                }
            }
    }
}
