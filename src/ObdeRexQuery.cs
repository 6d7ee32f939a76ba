/*
 * Talks to the mediation backend through HTTP POST requests with JSON bodies: it fetches the
 * mediation config for this app and device, and it sends statistics events. Both paths skip the
 * request when the network is unreachable, and both build their body with JsonUtility, taking
 * device details from the query extension chosen for the platform. postQuery runs the request as a
 * coroutine on this component, so the component must sit on an active GameObject, and it hands the
 * outcome to an optional callback.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Text;
using UnityEngine.Networking;
using ObdeRex;
using BouncingBallAds.AdvertisingIds;
using GamesQueryResult;

public class ObdeRexQuery : MonoBehaviour
{
  /// <summary>
  /// Subtracted from DateTime.UtcNow to get the time elapsed since the Unix epoch.
  /// </summary>
  private readonly DateTime _epochDateTime = new DateTime(1970, 1, 1, 0, 0, 0);

  private readonly IObdeRexQueryExtension _queryExtension = ObdeRexQueryExtensions.CreateExtension();

  private static string configAPIURLProd = "https://api.mediation.example/mediation";
  private static string configAPIURLDev = "https://dev.api.mediation.example/mediation";

  private static string eventAPIURL = "https://events.mediation.example/mediation";
  
  // MARK: Utils

  public static bool IsNetworkReachable()
  {
    return Application.internetReachability != NetworkReachability.NotReachable;
  }

  // MARK: Custom Type

  public delegate void ObdeRexConfigCallback(ObdeRexConfig config);

  // MARK: Fetch Config

  public void fetchObdeRexConfig(ObdeRexConfigCallback callback)
  {
    // Answering null rather than the default config tells ObdeRexManager to retry later.
    if (!IsNetworkReachable())
    {
      callback(null);
      return;
    }

    ObdeRexFetchConfigRequest request = new ObdeRexFetchConfigRequest();

    request.app_id = Application.identifier;
    request.app_version = Application.version;
    request.device_gen = _queryExtension.GetDeviceGeneration();
    request.device_type = _queryExtension.GetDeviceType();
    request.os_version = _queryExtension.GetOsVersion();

    string jsonBody = JsonUtility.ToJson(request);

    // A response body that is not valid JSON counts as a failed request: the default config.
    postQuery(configAPIURLProd, jsonBody, rq => { rq.SetRequestHeader("X-Env", "prod"); }, result =>
    {
      // Every failed request also answers with a non-null default config, which ObdeRexManager
      // takes as a finished fetch.
      if (result.isSuccess)
      {
        ObdeRexConfig config;
        try
        {
          config = JsonUtility.FromJson<ObdeRexConfig>(result.responseString);
        }
        catch (ArgumentException)
        {
          config = ObdeRexConfig.getDefaultConfig();
        }
        callback(config);
      }
      else
      {
        callback(ObdeRexConfig.getDefaultConfig());
      }
    });
  }

  // MARK: Send Statistic

  public void SendMediationEvent(string advertiser, string type, string value, string mediation_id, string rule_id)
  {
    // While offline, events are dropped rather than queued.
    if (!IsNetworkReachable())
      return;

    TimeSpan elapsedTime = DateTime.UtcNow.Subtract(_epochDateTime);
    string advertisingId = AdvertisingIdUtils.GetProvider().GetAdvertisingId();

    ObdeRexEventRequest request = new ObdeRexEventRequest();

    request.advertiser = advertiser;
    request.type = type;
    request.value = value;
    // Both fields count from the epoch: at 1.5 s past it, local_ts is 1 and local_ts_micro is
    // 1500, a count of whole milliseconds.
    request.local_ts = (long)elapsedTime.TotalSeconds;
    request.local_ts_micro = (long)elapsedTime.TotalMilliseconds;
    request.advertising_id = advertisingId;
    request.vendor_id = _queryExtension.GetVendorId();
    request.installation_id = "noid";
    request.mediation_id = mediation_id;
    request.rule_id = rule_id;

    string jsonBody = JsonUtility.ToJson(request);

    // No callback is passed, so the outcome of the event request is ignored.
    postQuery(eventAPIURL, jsonBody, rq => { rq.SetRequestHeader("X-Env", "prod"); }, null);
  }

  // MARK: HTTPS Post

  public void postQuery(string uri, string parameters, Action<UnityWebRequest> customHeadersCallback, Action<Result> callback)
  {
    StartCoroutine(postRoutine("POST", uri, parameters, customHeadersCallback, callback));
  }

  IEnumerator postRoutine(string method, string uri, string parameters, Action<UnityWebRequest> customHeadersCallback, Action<Result> callback = null)
  {
    // The body is sent as raw UTF-8 bytes, and the buffer download handler keeps the response text
    // for the callback.
    UnityWebRequest request = new UnityWebRequest(uri) { uploadHandler = new UploadHandlerRaw(new UTF8Encoding().GetBytes(parameters)), downloadHandler = new DownloadHandlerBuffer(), method = method };

    // Headers have to be set before the request is sent, so this runs first.
    customHeadersCallback?.Invoke(request);

    // Disposes the request and its handlers once the callback has read the response.
    using (request)
    {
      yield return request.Send();

      // Both transport errors and HTTP status errors produce a failed Result that carries the
      // error text instead of the body.
      if (request.isNetworkError || request.isHttpError)
      {
        callback?.Invoke(new Result(false, request.error));
      }
      else
      {
        callback?.Invoke(new Result(true, request.downloadHandler.text));
      }
    }
  }
}
