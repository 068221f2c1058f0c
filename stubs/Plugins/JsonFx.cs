// Stand-in for JsonFx: only its JsonIgnore attribute, which marks members the game's JSON code leaves out.
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }
}
