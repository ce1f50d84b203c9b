/*
 * Holds a registry of AirWatch objects keyed by string, plus a set of string key constants to look
 * them up with. Reading the indexer with an unknown key creates and stores a new AirWatch built
 * from that key, so callers can read any key without checking first. Remove and RemoveAll drop
 * entries, and a later read of the same key starts a fresh instance.
 */
using System;
using System.Collections.Generic;

namespace GarroVik
{

  public class AirWatchKeys
  {
    public const string UseKey = "UseWatch";
    public const string SafeModeKey = "SafeModeWatch";
    public const string ConnectKey = "ConnectWatch";
    public const string GetTurnServerKey = "GetTurnServerWatch";
    public const string RunApiKey = "RunApiWatch";
    public const string ControlKey = "Control";
  }


  public class AirWatchs
  {
    /// <summary>
    /// Maps each key to its single AirWatch, so repeated reads of one key return the same object.
    /// </summary>
    private Dictionary<String, AirWatch> _multiTimes;
    public AirWatchs()
    {
      _multiTimes = new Dictionary<string, AirWatch>();
    }

    public void Remove(string key)
    {
      if (_multiTimes != null && _multiTimes.ContainsKey(key))
      {
        _multiTimes.Remove(key);
      }
    }

    public void RemoveAll()
    {
      if (_multiTimes != null)
      {
        _multiTimes.Clear();
      }
    }

    /// <summary>
    /// Writing replaces any stored instance outright; reading a missing key adds a new
    /// AirWatch(key) before returning it.
    /// </summary>
    public AirWatch this[string key]
    {
      get
      {
        // Rebuilds the dictionary if it is null, so a read never fails on a missing map.
        if (_multiTimes == null)
        {
          _multiTimes = new Dictionary<string, AirWatch>();
        }

        if (!_multiTimes.ContainsKey(key))
        {
          _multiTimes[key] = new AirWatch(key);
        }
        return _multiTimes[key];
      }

      set
      {
        _multiTimes[key] = value;
      }
    }
  }
}
