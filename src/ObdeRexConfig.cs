/*
 * Serializable data shapes for the mediation config, its placements and advertisers, a
 * config-fetch request, and a tracking event. All are plain public fields with snake_case names,
 * the form that field-based serializers read.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ObdeRexConfig
{
    public List<ObdeRexPlacement> placements;
    public string mediation_id;

    /// <summary>
    /// Builds an empty config with no placements. The mediation_id is "noid#" plus a new GUID, so
    /// each default config gets a distinct id marked by that prefix.
    /// </summary>
    public static ObdeRexConfig getDefaultConfig()
    {
        return new ObdeRexConfig
        {
            placements = new List<ObdeRexPlacement>(),
            mediation_id = "noid#" + Guid.NewGuid().ToString()
        };
    }
}

[Serializable]
public class ObdeRexPlacement
{
    public string placement_id;
    public string rule_id;
    public List<ObdeRexAdvertiser> advertisers;
}

[Serializable]
public class ObdeRexAdvertiser
{
    public string advertiser_id;
    public float interstitial_timeout;
    public float rewarded_timeout;
}

[Serializable]
public class ObdeRexFetchConfigRequest
{
    public string app_id;
    public string app_version;
    public int device_gen;
    public string device_type;
    public string os_version;
}

[Serializable]
public class ObdeRexEventRequest
{
    public string advertiser;
    public string type;
    public string value;
    public long local_ts;
    public long local_ts_micro;
    public string advertising_id;
    public string vendor_id;
    public string installation_id;
    public string mediation_id;
    public string rule_id;
}
