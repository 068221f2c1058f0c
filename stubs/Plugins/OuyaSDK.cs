// Stand-in for the OUYA SDK (OuyaSDK gamer-info listeners): no OUYA console, so listeners are kept and never called.
using System.Collections.Generic;

public static class OuyaSDK
{
    public interface IFetchGamerInfoListener
    {
        void OuyaFetchGamerInfoOnSuccess(string uuid, string username);
        void OuyaFetchGamerInfoOnFailure(int errorCode, string errorMessage);
        void OuyaFetchGamerInfoOnCancel();
    }

    static readonly List<IFetchGamerInfoListener> s_Listeners = new List<IFetchGamerInfoListener>();

    public static void registerFetchGamerInfoListener(IFetchGamerInfoListener listener)
    {
        if (!s_Listeners.Contains(listener)) s_Listeners.Add(listener);
    }

    public static void unregisterFetchGamerInfoListener(IFetchGamerInfoListener listener)
    {
        s_Listeners.Remove(listener);
    }
}
