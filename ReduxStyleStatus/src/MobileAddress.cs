/*
 * A plain data record holding a prefix, a country and a length.
 */
using UnityEngine;

public class MobileAddress
{
    public string prefix;
    public string country;
    public uint length;
}
