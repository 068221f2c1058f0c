/*
 * Selects and loads the zone a server runs. The zone starts as m_ZoneToLoad and is overridden by a
 * "Zone=" line in the server config file. The first instance becomes a static singleton that
 * survives scene loads, answers GetServerZone queries and loads a new zone on LoadZoneForMatch.
 * Later instances do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ServerSelectZone : MonoBehaviour
{
    public string m_ZoneToLoad = "Zone-MOBA";

    private static Dictionary<string, int> sm_AccountCredits = null;

    private static ServerSelectZone m_This = null;
    
    void Awake()
    {
        // A second instance returns before registering, so only the first one answers queries.
        if (null != m_This)
        {
            // should only be one on the server at any time
            return;
        }
        m_This = this;

        DontDestroyOnLoad(gameObject);
        Messenger<string>.AddListener(gameObject, "GetServerZone", OnGetServerZone);
        Messenger<string>.AddListener(gameObject, MsgKeys.LoadZoneForMatch, OnLoadServerZone);

        //Set the IsServer flag so that things that declare OfflineListener's in
        //their awake functions don't run before the server flag is set properly
        OfflineListener.sm_IsServer = true;

        string szCfg = ConfigHelper.GetServerConfig();

        try
        {
            StreamReader reader = File.OpenText(szCfg);
            if (null != reader)
            {
                while (!reader.EndOfStream)
                {
                    string szLine = reader.ReadLine();
                    // Lines are split on '='; only lines with exactly two parts count, so a value
                    // that contains '=' is skipped. Keys other than Zone are ignored, and the last
                    // Zone line wins.
                    string[] rgValue = szLine.Split('=');
                    if (2 == rgValue.Length)
                    {
                        switch (rgValue[0])
                        {
                            case "Zone":
                                m_ZoneToLoad = rgValue[1];
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure opening or reading the file keeps the zone already set, whether the
            // default or a value from earlier lines.
            Utilities.LogDate("No server config file found:" + szCfg);
        }
        Utilities.LogDate("Zone to load:" + m_ZoneToLoad);
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        // Only the registered singleton removes the listeners and clears the slot, so another
        // instance can take over later.
        if (m_This == this)
        {
            Messenger<string>.RemoveListener(gameObject, "GetServerZone", OnGetServerZone);
            Messenger<string>.RemoveListener(gameObject, MsgKeys.LoadZoneForMatch, OnLoadServerZone);
            m_This = null;
        }
    }

    public void OnGetServerZone(ref string ZoneName)
    {
        ZoneName = m_ZoneToLoad;
    }

    public void OnLoadServerZone(ref string zoneToLoad)
    {
        // The new zone is stored before loading so later GetServerZone queries report it.
        m_ZoneToLoad = zoneToLoad;
        LoadLevelUtility.LoadLevel(zoneToLoad);
    }
}
