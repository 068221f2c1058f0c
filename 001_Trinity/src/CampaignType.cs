/*
 * Lists the kinds of campaign, numbered implicitly from ANT as zero to Combat as six.
 */
using System;
using System.Runtime.CompilerServices;

[Serializable]
public enum CampaignType
{
    ANT,
    Jabberwocky,
    AngelFire,
    Hirudo,
    Raid,
    Race,
    Combat
}
