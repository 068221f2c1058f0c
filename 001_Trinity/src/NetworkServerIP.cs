/*
 * Component exposing a server IP string that is set only by its field initializer.
 */
using uLink;
using UnityEngine;

public class NetworkServerIP : uLink.MonoBehaviour
{
    string m_ServerIP = "127.0.0.1";

    public string GetServerIP()
    {
        return m_ServerIP;
    }
}
