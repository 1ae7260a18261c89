/*
 * Decodes ANT+ cadence sensor messages into candance, in revolutions per minute. Each message
 * first passes through the base helpers for close handling, reopening and product pages. For
 * 9-byte or extended messages other than manufacturer and product pages, the event time and
 * revolution count in bytes 5-8 are differenced against the previous message. The first data
 * message seeds the previous values, so it yields zero deltas.
 */
using ANT_Managed_Library;
using System;

internal class BicyleCadence : ANTPlusChannel
{
  // Private Variables
  bool bSeenCadence = false; // Indicates if we have seen a cadence data page

  UInt16 usPervEventTime = 0;
  UInt16 usPervCadenceRevolution = 0;

  public double candance;//踏频


  /// <summary>
  /// Sets device type 0x7A and period 8102, and defaults to channel slot 5 when channelValue is 0.
  /// </summary>
  public BicyleCadence(UInt16 deviceNumber, byte transmitType, byte channelValue = 0)
  {
    _deviceTypeID = 0x7A;
    _transmitType = (byte)transmitType;
    _messagePeriod = 8102;

    this._deviceNumber = deviceNumber;

    if (channelValue == 0)
      this.channelNum = 5;
    else
      this.channelNum = channelValue;
  }

    public override void ANTPlueChannelResponse(ANT_Response response) //Cadence
    {
    if (UnassignChannelifChannelClose(response))
      return;
    ANTPlusTimeoutCheck(response);
    ParseProductAndManuOfDataPage(response);
    if (response.messageContents.Length == 9 || response.isExtended())
    {
      signalUpdate();
      // Identify the page: manufacturer and product pages carry no cadence data
      byte page = response.messageContents[1];
      if (page != 0x02 && page != 0x03 && page != 0x82 && page != 0x83)
      {
      CadencePage cp;
      cp.usEventTime = (UInt16)((UInt16)(response.messageContents[5]) | (UInt16)(response.messageContents[6]) << 8); ;
      cp.usCadenceRevolution = (UInt16)((UInt16)(response.messageContents[7]) | (UInt16)(response.messageContents[8]) << 8); ;

      // Seeding with the current values makes the first deltas zero, so the device's whole counter
      // is not treated as one interval.
      if (!bSeenCadence)
      {
        bSeenCadence = true;
        usPervEventTime = cp.usEventTime;
        usPervCadenceRevolution = cp.usCadenceRevolution;
      }
      UInt16 usEventTimeDifference = GetDifference(cp.usEventTime, usPervEventTime);
      UInt16 usCadenceRevolutionDifference = GetDifference(cp.usCadenceRevolution, usPervCadenceRevolution);

      usPervEventTime = cp.usEventTime;
      usPervCadenceRevolution = cp.usCadenceRevolution;
  
      if(usEventTimeDifference > 0)
      {
        // Event time counts 1/1024 s, so rpm = revolutions / ticks * 1024 * 60; 2 revolutions over
        // 1536 ticks give 80.0.
        candance = (double)usCadenceRevolutionDifference / (double)usEventTimeDifference * 1024 * 60;
                candance = Math.Round(candance,2);
                valcount = 0;
            }
            else if(usCadenceRevolutionDifference == 0){
                if (valcount> 12)
                {
                    candance = 0;
                }
                valcount++;
            }
      countUpdate(); //响应次数计数
      }
      // Extended messages skip the page 80/81 requests.
      if (!response.isExtended())
      {
        CommonDataPageParse(response);
      }
    }
  }

  public struct CadencePage
  {
    public UInt16 usEventTime;
    public UInt16 usCadenceRevolution;
  }
}
