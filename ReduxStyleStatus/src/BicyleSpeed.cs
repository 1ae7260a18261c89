/*
 * Decodes ANT+ speed sensor messages into speed, computed from the revolution count and event
 * time. After the base helpers for close handling, reopening and product pages, each 9-byte or
 * extended message bumps sigCount. Pages 0x00 and 0x05 and their 0x80-flagged forms are
 * differenced against the previous speed page, and the other listed pages are ignored here.
 * Non-extended messages then go through the common page requests.
 */
using ANT_Managed_Library;
using System;

internal class BicyleSpeed : ANTPlusChannel
{
  // Private Variables
  bool bSeenSpeed = false;

  UInt16 usPervEventTime = 0;
  UInt16 usPervSpeedRevolution = 0;

  /// <summary>
  /// Set as revolution delta * 1024 / event-time delta, which is revolutions per second; no wheel
  /// circumference is applied in this class.
  /// </summary>
  public double speed;//速度，单位是米

  /// <summary>
  /// Sets device type 0x7B and period 8118, and defaults to channel slot 3 when channelValue is 0.
  /// </summary>
  public BicyleSpeed(UInt16 deviceNumber, byte transmitType, byte channelValue = 0)
  {
    _deviceTypeID = 0x7B;
    _transmitType = (byte)transmitType;
    _messagePeriod = 8118;

    this._deviceNumber = deviceNumber;

    if (channelValue == 0)
      this.channelNum = 3;
    else
      this.channelNum = channelValue;
  }
    public override void ANTPlueChannelResponse(ANT_Response response) //Speed
    {
    if (UnassignChannelifChannelClose(response))
      return;
    ANTPlusTimeoutCheck(response);
    ParseProductAndManuOfDataPage(response);
    if (response.messageContents.Length == 9 || response.isExtended())
    {
      signalUpdate();//收到数据
      switch (response.messageContents[1])
      {
        case 0x00:
        case 0x05:
        case 0x80:
        case 0x85:
          SpeedPage sp;
          sp.usEventTime= (UInt16)((UInt16)(response.messageContents[5]) | (UInt16)(response.messageContents[6]) << 8); ;
          sp.usSpeedRevolution = (UInt16)((UInt16)(response.messageContents[7]) | (UInt16)(response.messageContents[8]) << 8); ;

          // The first speed page seeds the previous values, so its deltas are zero.
          if (!bSeenSpeed)
          {
            bSeenSpeed = true;
            usPervEventTime = sp.usEventTime;
            usPervSpeedRevolution = sp.usSpeedRevolution;
          }

          UInt16 usEventTimeDifference = GetDifference(sp.usEventTime, usPervEventTime);
          UInt16 usSpeedRevolutionDifference = GetDifference(sp.usSpeedRevolution, usPervSpeedRevolution);

          usPervEventTime = sp.usEventTime;
          usPervSpeedRevolution = sp.usSpeedRevolution;

          if (usEventTimeDifference > 0)
          {
            // Event time counts 1/1024 s: 3 revolutions over 1024 ticks give 3.0, and over 2048
            // ticks give 1.5.
            double fCalcSpeed = (double)usSpeedRevolutionDifference / (double)usEventTimeDifference * 1024;
            speed = Math.Round(fCalcSpeed, 2);
            valcount = 0;
          }
          else if(usSpeedRevolutionDifference == 0)
          {
                        if (valcount > 12)
                        {
                            speed = 0;
                        }
                        valcount++;
                    }

                    countUpdate(); //响应次数计数
          break;

                // These pages change no speed fields; pages 2, 3, 0x82 and 0x83 were already
                // handled by ParseProductAndManuOfDataPage.
                case 0x01:
                    break;
                case 0x02:
                    break;
                case 0x03:
                    break;
                case 0x04:
                    break;
                case 0x81:
                    break;
                case 0x82:
                    break;//制造商信息
                case 0x83:
                    break;//产品信息
                case 0x84:
                    break;
            }
            if (!response.isExtended())
            {
                CommonDataPageParse(response); //解析产品和制造信息函数
            }
        }
    }
    /// <summary>
    /// Holds the raw event time and revolution count from bytes 5-6 and 7-8, low byte first.
    /// </summary>
    public struct SpeedPage
    {
        public UInt16 usEventTime;
        public UInt16 usSpeedRevolution;
    }
}
