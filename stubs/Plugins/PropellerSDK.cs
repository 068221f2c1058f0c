// Stand-in for the Propeller (GREE) tournament SDK: no tournament service here, so a launch reports failure to its listener.
using System.Collections.Generic;

public abstract class PropellerSDKListener
{
    public virtual void SdkCompletedWithMatch(Dictionary<string, string> matchResult) { }
    public virtual void SdkCompletedWithExit() { }
    public virtual void SdkFailed(string reason) { }
}

public static class PropellerSDK
{
    const string Unavailable = "Propeller tournaments are not available";

    public static bool Launch(PropellerSDKListener listener)
    {
        listener.SdkFailed(Unavailable);
        return false;
    }

    public static bool LaunchWithMatchResult(Dictionary<string, object> matchResult, PropellerSDKListener listener)
    {
        listener.SdkFailed(Unavailable);
        return false;
    }
}
