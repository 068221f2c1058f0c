/*
 * Holds a forge loadout as key/value pairs and converts it to and from a text form of key:value
 * items joined by '|'. Values of the form '1/<ticks>' are timestamps. FromStringServer parses the
 * text and adds the current UTC ticks to each such value. ToStringClient subtracts the current
 * ticks, serializes, and then adds them back, so the in-memory entries keep holding absolute
 * times.
 */
using System;
using System.Collections.Generic;

public class ForgeLoadout
{
    protected Dictionary<string, string> m_Entries;

    public Dictionary<string, string> Entries { get { return m_Entries; } }

    /// <summary>
    /// By using Dictionary<string, string>, when submitting/reading Loadout strings,
    /// we can error correct against entirely new entries by default, as well as
    /// uninitialized ones.
    /// </summary>
    public ForgeLoadout()
    {
        m_Entries = new Dictionary<string, string>();
    }

    public ForgeLoadout(string loadout)
    {
        FromString(loadout);
    }

    public void FromString( string loadout )
    {
        // Parsing always starts from an empty dictionary, so earlier entries are dropped. Each key
        // may appear only once, because Dictionary.Add throws on a repeated key.
        m_Entries = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(loadout))
        {
            string[] elements = loadout.Split('|');

            for (int iLo = 0; iLo < elements.Length; ++iLo)
            {
                if (string.IsNullOrEmpty(elements[iLo]))
                { continue; }

                // Only the text before a second ':' is kept: 'a:1/5:x' gives key 'a' and value
                // '1/5'. An item with an empty key, such as ':x', is skipped, and a bare 'a' gets
                // an empty value.
                string[] val = elements[iLo].Split(':');
                if (val.Length > 0 && val[0].Length > 0)
                {
                    this.m_Entries.Add(val[0], val.Length > 1 ? val[1] : string.Empty);
                }
            }
        }
    }

    public override string ToString()
    {
        string loadout = string.Empty;

        int didsofar = 0;
        foreach (KeyValuePair<string, string> i in this.m_Entries)
        {
            loadout += i.Key;
            // Empty values are written as the bare key, so {a:'1', b:''} becomes 'a:1|b', which
            // FromString reads back as the same entries.
            if (!string.IsNullOrEmpty(i.Value))
            { loadout = loadout + ":" + i.Value; }
            if (++didsofar < this.m_Entries.Count)
            { loadout += "|"; }
        }

        return loadout;
    }

    /// <summary>
    /// Loadouts from the Server need to have their time-stamps converted into DateTime.
    /// </summary>
    public void FromStringServer(string loadout)
    {
        FromString(loadout);
        ConvertEntryTimestamps(false);
    }

    /// <summary>
    /// Loadouts to the client need to have their own, local time-stamps.
    /// </summary>
    public string ToStringClient()
    {
        ConvertEntryTimestamps(true);
        string srv = ToString();
        ConvertEntryTimestamps(false);
        return srv;
    }

    protected void ConvertEntryTimestamps(bool ToDelta)
    {
        Dictionary<string, string> Updated = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> i in this.m_Entries)
        {
            // The text after '1/' must parse as a long. Changes are gathered in Updated and
            // applied after the loop, because assigning into m_Entries while enumerating it would
            // invalidate the enumerator.
            if (i.Value.Length > 1 && i.Value[0] == '1' && i.Value[1] == '/')
            {
                if (ToDelta)
                {
                    // Example: an entry holding now plus 600000000 ticks (one minute, at
                    // 10,000,000 ticks per second) becomes '1/600000000'.
                    Updated.Add(i.Key, "1/" + (long.Parse(i.Value.Substring(2)) - DateTime.UtcNow.Ticks).ToString());
                }
                else
                {
                    Updated.Add(i.Key, "1/" + (long.Parse(i.Value.Substring(2)) + DateTime.UtcNow.Ticks).ToString());
                }
            }
        }
        foreach (KeyValuePair<string, string> i in Updated)
        {
            this.m_Entries[i.Key] = i.Value;
        }
    }

    public bool TryGetValue(string key, out string val)
    {
        return this.m_Entries.TryGetValue(key, out val);
    }

    public void SetValue(string key, string val)
    {
        this.m_Entries[key] = val;
    }

    public string[] GetEntries()
    {
        string[] entries = new string[this.m_Entries.Count];
        int iEnt = 0;
        foreach (string fKey in this.m_Entries.Keys)
        { entries[iEnt++] = fKey; }

        return entries;
    }
}
