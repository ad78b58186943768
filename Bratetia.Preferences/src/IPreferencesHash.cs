/*
 * Contract for a string-keyed object store with an optional expiry gap, removal and an open step.
 */
using System;

namespace Bratetia.Preferences
    
    
{
  interface IPreferencesHash
  {
    object this[string key]
    {
      get;
      set;
    }

    object this[string key, TimeSpan ExpireGap]
    {
      get;
      set;
    }

    void Remove(string key);
    void Open();
  }
}
