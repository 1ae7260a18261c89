/*
 * Serializable records for one catalogue entry and its unlock rules. The gear screen reads state 1
 * as acquired, 0 as locked with rules, and -1 as expired; it treats expire as hours and gold as
 * the price.
 */
using System.Collections.Generic;
using System;
using LitJson;

[Serializable]
public class EquipmentItem
{
    public string eid;
    public string rid = string.Empty;
    public string tid = string.Empty;
    public string name;
    public bool exclusive = false;
    public int level;
    public int state;
    public float expire;
    public int gold;
    public string intro = string.Empty;
    public List<EquipmentRule> rules = new List<EquipmentRule>();
}

[Serializable]
public class EquipmentRule
{
    public string arg1;
    public string arg2;
    public string desc;
    public long start_at;
    public long end_at;
    public long current;
    public string typeId;
}
