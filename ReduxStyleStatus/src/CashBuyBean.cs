/*
 * Holds one purchase's type, display name, price text and server id.
 */
using UnityEngine;

public class CashBuyBean  {
    public CashBuyType cashBuyType;
    public string name;
    public string price;
    public string buyId;
}
