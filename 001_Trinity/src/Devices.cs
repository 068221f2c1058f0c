using System.Collections.Generic;
using UnityEngine;

public class Devices {

  public enum Device {
    iPhone3,
    iPhone4,
    iPhone5,
    iPad2,
    iPad3,
    KindleFire,
    HD720,
    HD1080,
    HD2K,
    HD4k
  }

  /// <summary>
  /// Only devices listed here can be matched, and GetResolution throws for any other.
  /// </summary>
  static Dictionary<Device, Resolution> Resolutions = new Dictionary<Device, Resolution>()
  {
    { Device.iPhone3, new Resolution { width = 480, height = 320 } },
    { Device.iPhone4, new Resolution { width = 960, height = 640 } },
    { Device.iPhone5, new Resolution { width = 1136, height = 640 } },
    { Device.iPad2, new Resolution { width = 1024, height = 768 } },
    { Device.iPad3, new Resolution { width = 2048, height = 1536 } },
    { Device.KindleFire, new Resolution { width = 1024, height = 600 } },
    { Device.HD720, new Resolution { width = 1280, height = 720 } },
    { Device.HD1080, new Resolution { width = 1920, height = 1080 } },
    { Device.HD2K, new Resolution { width = 2048, height = 1080 } },
    { Device.HD4k, new Resolution { width = 3840, height = 2160 } }
  };

  public static Resolution GetResolution(Device device){
    if(Resolutions.ContainsKey(device)) {
      return Resolutions[device];
    } else {
      throw new System.Exception("Device resolution not found");
    }
  }
  /*
    Finds the closest device that the resolution/aspect ratio belongs to.
    Usage:
    Devices.GetClosestDevice(new Resolution { width = 1280, height = 720})
  */
  public static Device GetClosestDevice(Resolution resolution){
    // -1 marks "no candidate yet", since real differences are never negative.
    int closestX = -1;
    int closestY = -1;
    //default for unfound devices
    Device closestDevice = Device.HD2K;
    foreach(KeyValuePair<Device,Resolution> kvp in Resolutions) {
      if(kvp.Value.width == resolution.width && kvp.Value.height == resolution.height) {
        return kvp.Key;
      }
      int diffX = Mathf.Abs(kvp.Value.width - resolution.width);
      int diffY = Mathf.Abs(kvp.Value.height - resolution.height);
      // A candidate replaces the pick only if its combined distance over both axes is no larger. For
      // 1300x700 the pick moves iPhone3, iPhone4, iPhone5, then HD720 (off by 20, 20), which no later
      // entry beats.
      if(closestX == -1 || (diffX + diffY <= closestX + closestY)) {
        closestX = diffX;
        closestY = diffY;
        closestDevice = kvp.Key;
      }
    }
    return closestDevice;
  }
}
