using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;

/// <summary>
/// This is the component that instantiates all the tech from the server done
/// in 'ProcessTech' when the api loads the options
/// </summary>
public class TechManager : MonoBehaviour
{
    protected Dictionary<int, Tech> m_TechList = new Dictionary<int, Tech>();

    /// <summary>
    /// Covers an options-loaded event that fired before this component started listening.
    /// </summary>
    protected void Start()
    {
        // handle OnLoadOptionsComplete if we missed it for some reason
        if (m_TechList.Count == 0)
        {
            ProcessTech();
        }
    }

    protected void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);

        Messenger<int, Tech>.AddListener(gameObject, "GetTechByOptionID", OnGetTechByOptionID);
    }
    protected void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);

        Messenger<int, Tech>.RemoveListener(gameObject, "GetTechByOptionID", OnGetTechByOptionID);
    }

    protected void OnLoadOptionsComplete()
    {
        ProcessTech();
    }

    protected void ProcessTech()
    {
        // Each load rebuilds the table from scratch. Options with no Extra text produce no Tech.
        m_TechList.Clear();

        // iterate through all options and pick out the ones of type and put in list
        string TechName = "tech";

        Dictionary<int, Option> options = null;
        Messenger<string, Dictionary<int, Option> >.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref TechName, ref options);

        if (null != options && options.Count > 0)
        {
            foreach (Option option in options.Values)
            {
                if (null != option.Extra &&
                    option.Extra.Length > 0)
                {
                    Tech newTech = new Tech();

                    newTech.m_OptionID = option.OptionID;
                    newTech.m_Name = option.Name;
                    newTech.m_Description = option.Description;

                    // Extra looks like "tier@2|msg@AddMaxHealth|val@25|icon@name". Tokens without
                    // exactly one '@', or with unknown keys, are ignored. The val Parse uses the
                    // invariant culture; both Parse calls throw on bad numbers, which ends processing.
                    string [] tokens = option.Extra.Split(new char[]{'|'});
                    foreach (string token in tokens)
                    {
                        string [] innerToken = token.Split(new char[]{'@'});

                        // tokens are in the form '<str>@<somevalue>'
                        if (innerToken.Length == 2)
                        {
                            switch (innerToken[0])
                            {
                            case "tier":
                                newTech.m_Tier = int.Parse(innerToken[1]);
                                break;

                            case "msg":
                                newTech.m_Message = innerToken[1];
                                break;

                            case "val":
                                newTech.m_Value = float.Parse(innerToken[1], System.Globalization.CultureInfo.InvariantCulture);
                                break;

                            case "icon":
                                newTech.m_Icon = innerToken[1];
                                break;
                            }
                        }
                    }

                    // Add throws if two options share an OptionID.
                    m_TechList.Add(newTech.m_OptionID, newTech);
                }
            }

            // broadcast the load complete
            Messenger.BroadcastToAllListeners("TechLoaded");
        }
    }

    protected void OnGetTechByOptionID(ref int optionID, ref Tech tech)
    {
        // TryGetValue sets tech to null when the ID is unknown, overwriting whatever the caller
        // passed in.
        m_TechList.TryGetValue(optionID, out tech);
    }
}
