/*
 * Turns ANT+ bicycle power messages into power, cadence, torque and speed fields. The handler
 * switches on the page number in byte 1. Page 0x01 keeps the smallest offset seen. The power-only,
 * wheel-torque, crank-torque and torque-frequency pages each keep their own previous counters and
 * compute values from wrapped deltas, and the first sight of a page seeds its counters. Power
 * results of 3000 or more are dropped, and the shared valcount zeroes outputs after more than 12
 * stale messages in a row. Non-extended messages then go through the common page requests, and
 * every 9-byte or extended message triggers the registered callback.
 */
using ANT_Managed_Library;
using System;
internal class BicylePower : ANTPlusChannel
{
  // Constants
  private const ushort MIN_SLOPE = 100;
  /// <summary>
  /// IsSlopeInvalid rejects slopes outside 100-500, and a torque-frequency page with such a slope
  /// updates no outputs.
  /// </summary>
  private const ushort MAX_SLOPE = 500;

  // Private Variables
  private bool bSeenCTF = false; //Indicates if we have seen a Crank Torque Frequency data page
  private ulong ulAcumCTFEventCount = 0;
  private byte ucPrevCTFEventCount = 0;
  private UInt16 usPrevTime2000 = 0;
  private UInt16 usPrevCTFTicks = 0;
  private bool beenSeeOffset = false;
  private byte seeOffsetCount = 0;

  private bool bSeenPower = false; // Indicates if we have seen a Power Only data page

  private byte ucPrevPowerEventCount = 0;
  private UInt16 usPrevAcumPower = 0;

  private bool bSeenWheelTorque = false;
  private byte usPrevWheelEventCount = 0;
  private byte ucPrevWheelTicks = 0;
  private UInt16 usPrevWheelPeriod = 0;
  private UInt16 usPrevWheelAccTorque = 0;

  private bool bSeenCrankTorque = false;
  private byte usPrevEventCounter = 0;
  private byte usPrevCrankTicks = 0;
  private UInt16 usPrevPeriod = 0;
  private UInt16 usPrevAccTorque = 0;

  /// <summary>
  /// Used until a page 0x01 arrives; the first offset page replaces this value, and later pages can
  /// only lower it.
  /// </summary>
  private UInt16 usCTFOffset = 501; //The slowest possible fixed point time to calculate offset from

  public double power;
  public double cadence;
  public double torque;
  public double speed;

  /// <summary>
  /// Sets device type 0x0B and period 8182, and defaults to channel slot 2.
  /// </summary>
  public BicylePower(UInt16 deviceNumber, byte transmitType, byte channelValue = 0)
  {
    _deviceTypeID = 0xB;
    _transmitType = (byte)transmitType;
    _messagePeriod = 8182;

    this._deviceNumber = deviceNumber;

    if (channelValue == 0)
      this.channelNum = 2;
    else
      this.channelNum = channelValue;
  }

  bool IsSlopeInvalid(UInt16 usSlope10)
  {
    if (usSlope10 < MIN_SLOPE || usSlope10 > MAX_SLOPE)
    {
      return true;
    }
    return false;
  }


  /// <summary>
  /// Sent as acknowledged data from the torque-frequency case, at most five times for the channel's
  /// life (seeOffsetCount).
  /// </summary>
  void sendOffsetRequest()
  {
    byte[] msg = new byte[8]{0x01, 0xAA, 0xFF, 0XFF, 0XFF, 0xFF, 0XFF, 0xFF};
    _channel.sendAcknowledgedData(msg);
  }

  public override void ANTPlueChannelResponse(ANT_Response response) //Power
  {
    if (UnassignChannelifChannelClose(response))
      return;
    ANTPlusTimeoutCheck(response);
    if (response.messageContents.Length == 9 || response.isExtended())
    {        // Dont read the 3 byte "channel get serial number" response
      // Pages not listed here change no fields but still reach the common parsing and the
      // callback.
      switch (response.messageContents[1])
      {
                case 0x1://偏移
                    // The offset is read high byte first (byte 7 high, byte 8 low), unlike the
                    // little-endian fields of pages 0x10-0x12.
                    UInt16 temp = (UInt16)((UInt16)(response.messageContents[8]) | (UInt16)(response.messageContents[7]) << 8);
                    if (!beenSeeOffset)
                    {
                        usCTFOffset = temp;
                        beenSeeOffset = true;
                    }

                    // Keeps the minimum: a lower later reading replaces the offset and a higher
                    // one is ignored.
                    if (temp < usCTFOffset)
                    {
                        usCTFOffset = temp;
                    }
                    break;

        case 0x10:        // Power only
          signalUpdate();//收到数据
          PowerOnlyPage pp;
          pp.ucPowEventCount = (byte)response.messageContents[2];
          pp.usAcumPower = (UInt16)((UInt16)(response.messageContents[5]) | (UInt16)(response.messageContents[6]) << 8);

          if (!bSeenPower)
          {
            bSeenPower = true;
            this.ucPrevPowerEventCount = pp.ucPowEventCount;
            this.usPrevAcumPower = pp.usAcumPower;
          }

          byte powerEventDelta = GetDifference(pp.ucPowEventCount, this.ucPrevPowerEventCount);
          UInt16 awsPowerDelta = GetDifference(pp.usAcumPower, this.usPrevAcumPower);

          this.ucPrevPowerEventCount = pp.ucPowEventCount;
          this.usPrevAcumPower = pp.usAcumPower;

          // A byte-4 value of 0xFF leaves cadence unchanged.
          if (response.messageContents[4] != 0xFF)
            this.cadence = (double)response.messageContents[4];

          if (powerEventDelta> 0 )
          {
                        // Shifting by 8 keeps 8 fractional bits through the integer division: 601
                        // over 3 events gives 153856 / 3 = 51285, and 51285 / 256.0 = 200.33.
                        double false_power = Math.Round((UInt32)(awsPowerDelta << 8) / powerEventDelta / 256.0, 2);
                        if (false_power < 3000)
                        {
                            power = false_power;
                            valcount = 0;
                        }
                    }
                    else if(awsPowerDelta == 0){
                        if (valcount > 12) {
                            power = 0;
                        }
                        valcount++;
                    }

                    countUpdate(); //响应次数计数
          break;

        case 0x11:       // Wheel torque
          signalUpdate();//收到数据
          WheelTorquePage wt;
          wt.usWheelEventCount = (byte)response.messageContents[2];
          wt.usWheelTicks = (byte)response.messageContents[3];
          wt.usWheelPeriod = (UInt16)((UInt16)(response.messageContents[5]) | (UInt16)(response.messageContents[6]) << 8); ;
          wt.usWheelAccTorque = (UInt16)((UInt16)(response.messageContents[7]) | (UInt16)(response.messageContents[8]) << 8); ;

          if (!bSeenWheelTorque)
          {
            bSeenWheelTorque = true;
            usPrevWheelEventCount = wt.usWheelEventCount;
            ucPrevWheelTicks = wt.usWheelTicks;
            usPrevWheelPeriod = wt.usWheelPeriod;
            usPrevWheelAccTorque = wt.usWheelAccTorque;
          }

          UInt32 ulWheelEventDiff= GetDifference(wt.usWheelEventCount, usPrevWheelEventCount);
          UInt16 usWheelPeroidDiff = GetDifference(wt.usWheelPeriod, usPrevWheelPeriod);
          UInt16 usWheelAccTorqueDiff = GetDifference(wt.usWheelAccTorque, usPrevWheelAccTorque);

          usPrevWheelEventCount = wt.usWheelEventCount;
          ucPrevWheelTicks = wt.usWheelTicks;
          usPrevWheelPeriod = wt.usWheelPeriod;
          usPrevWheelAccTorque = wt.usWheelAccTorque;

          if (response.messageContents[4] != 0xFF)
            this.cadence = (double)response.messageContents[4];
          // Protects the divisions below: when events arrive with no period change, the page is
          // skipped and valcount is untouched.
          if(usWheelPeroidDiff == 0 && ulWheelEventDiff > 0)
          {
                        break;
                    }
          if (ulWheelEventDiff > 0)
          {
            // The period counts 1/2048 s, so 2 events over 2048 ticks give a speed of 2.0.
            double fspeed = 2048.0 * ulWheelEventDiff / usWheelPeroidDiff;
                        speed = Math.Round(fspeed, 2);
            // Calculated as 128π * torque delta / period delta; 320 torque ticks over 2048 period
            // ticks give 62.83.
            double fpower = Math.Round(128.0 * Math.PI * usWheelAccTorqueDiff / usWheelPeroidDiff, 2);
                        if (fpower < 3000)
                        {
                            power = fpower;
                            valcount = 0;
                        }
                    }
          else if(usWheelAccTorqueDiff == 0)
          {
                        if (valcount > 12)
                        {
                            power = 0;
                        }
                        valcount++;
          }
          break;

        case 0x12:       //Crank Torque
          signalUpdate();//收到数据
          CrankTorquePage ct;
          ct.usEventCounter= (byte)response.messageContents[2];
          ct.usCrankTicks = (byte)response.messageContents[3];
          ct.usPeriod = (UInt16)((UInt16)(response.messageContents[5]) | (UInt16)(response.messageContents[6]) << 8); ;
          ct.usAccTorque= (UInt16)((UInt16)(response.messageContents[7]) | (UInt16)(response.messageContents[8]) << 8); ;

          if (!bSeenCrankTorque)
          {
            bSeenCrankTorque = true;
            usPrevEventCounter = ct.usEventCounter;
            usPrevCrankTicks = ct.usCrankTicks;
            usPrevPeriod = ct.usPeriod;
            usPrevAccTorque = ct.usAccTorque;
          }

          byte ucEventDifference = GetDifference(ct.usEventCounter, usPrevEventCounter);
          UInt16 usPeriodDifference = GetDifference(ct.usPeriod, usPrevPeriod);
          UInt16 usAccumulatedTorqueDifference = GetDifference(ct.usAccTorque, usPrevAccTorque);

          // Update the 'previous' variables for the next calculation
          usPrevEventCounter = ct.usEventCounter;
          usPrevCrankTicks = ct.usCrankTicks;
          usPrevPeriod = ct.usPeriod;
          usPrevAccTorque = ct.usAccTorque;

          // When byte 4 is 0xFF, cadence is derived as 60 * events * 2048 / period ticks, so 1
          // event over 1536 ticks gives 80.0.
          if (response.messageContents[4] == 0xFF) // Compute cadence from crank torque event count and time
          {
           // This check reads usPrevEventCounter, which was already set to this message's counter
           // above.
           if( usPrevEventCounter> 0 && usPeriodDifference > 0)
            {
                            double fValue = 60.0 * ucEventDifference * 2048 / usPeriodDifference;
                            cadence = Math.Round(fValue,2);
            }
          }
          else
          {
            this.cadence = (double)response.messageContents[4];
          }

          if (usAccumulatedTorqueDifference > 0 && usPeriodDifference > 0)
          {
            // Calculate Power
            double fspeed = Math.Round(128.0 * Math.PI * usAccumulatedTorqueDifference / usPeriodDifference,2);
                        if(fspeed < 3000)
                        {
                            power = fspeed;
                            valcount = 0;
                        }
          }
          else if(usAccumulatedTorqueDifference == 0)
          {
            if (valcount > 12)
            {
                            power = 0;
            }
            valcount++;
          }
          countUpdate(); //响应次数计数
          break;

        case 0x20:	 // Crank Torque Frequency Estimate
          signalUpdate();//收到数据
          // The first five torque-frequency pages each send an offset request, whether or not an
          // offset page has arrived.
          if (seeOffsetCount < 5)
          {
              seeOffsetCount++;
              this.sendOffsetRequest();
          }
          
          CrankTorqueFrequencyPage ctf;
          ctf.ucCTFEventCount= (byte)response.messageContents[2];
          // These three fields are big-endian, high byte first, unlike pages 0x10-0x12.
          ctf.usSlope10 = (UInt16)((UInt16)(response.messageContents[4]) | (UInt16)(response.messageContents[3]) << 8);
          ctf.usTime2000 = (UInt16)((UInt16)(response.messageContents[6]) | (UInt16)(response.messageContents[5]) << 8);
          ctf.usTorqueTicks = (UInt16)((UInt16)(response.messageContents[8]) | (UInt16)(response.messageContents[7]) << 8);

          if (!bSeenCTF)
          {
            bSeenCTF = true;
            ulAcumCTFEventCount = 0;
            ucPrevCTFEventCount = ctf.ucCTFEventCount;
            usPrevTime2000 = ctf.usTime2000;
            usPrevCTFTicks = ctf.usTorqueTicks;
          }

          byte ucCTFEventCountDifference = GetDifference(ctf.ucCTFEventCount, ucPrevCTFEventCount);
          UInt16 usTime2000Difference = GetDifference(ctf.usTime2000, usPrevTime2000);
          UInt16 usTorqueTicksDifference = GetDifference(ctf.usTorqueTicks, usPrevCTFTicks);

          ucPrevCTFEventCount = ctf.ucCTFEventCount;
          usPrevTime2000 = ctf.usTime2000;
          usPrevCTFTicks = ctf.usTorqueTicks;

          ulAcumCTFEventCount += ucCTFEventCountDifference;

          if (ucCTFEventCountDifference > 0)
          {
            if (usTime2000Difference > 0)
            {
              // Time counts 1/2000 s, so events * 60 * 2000 / time; in integer arithmetic, 2
              // events over 3000 ticks give 80.
              UInt32  ulCadence = (UInt32)(ucCTFEventCountDifference * 120000) / usTime2000Difference;

              if (!IsSlopeInvalid(ctf.usSlope10))
              {
                // Integer arithmetic in units of 1/32 of the stored torque: 3000 ticks over 3000
                // time ticks give 640000, minus 320 * offset 500 leaves 480000, and dividing by
                // slope 300 gives 1600, stored as torque 50.
                double fTorque = (( (usTorqueTicksDifference * 640000) / usTime2000Difference) - (320 * usCTFOffset)) / ctf.usSlope10;
                // π / 960 equals 2π / 60 / 32, so this is 2π * (fTorque / 32) * cadence / 60; 1600
                // at 80 rpm gives 418.88.
                double fPower = Math.Round(Math.PI * fTorque * ulCadence / 960.0,2); //Power = 2*pi*F(N.m)/ 60.0     W=(2 * 3.141592654)*Power(N.m)/60*Cadence
                                if (fPower < 3000)
                                {
                                    cadence = ulCadence;
                                    power = fPower;
                                    torque = Math.Round(fTorque / 32,2);
                                    valcount = 0;
                                }
              }
            }
          }
          else if(usTorqueTicksDifference == 0){
                    if (valcount > 12)
                    {
                        cadence = 0;
                        power = 0;
                        torque = 0;
                    }
                    valcount++;
                }
          countUpdate(); //响应次数计数
          break;

      }
      // Extended messages skip the page 80/81 requests but still reach callBack.
      if (!response.isExtended())
      {
        CommonDataPageParse(response);
      }
      callBack();
    }
  }
  private struct PowerOnlyPage
  {
    public byte ucPowEventCount;
    public UInt16 usAcumPower;
  }

  private struct WheelTorquePage
  {
    public byte usWheelEventCount;
    public byte usWheelTicks;
    public UInt16 usWheelPeriod;
    public UInt16 usWheelAccTorque;
  }

  private struct CrankTorquePage
  {
    public byte usEventCounter;
    public byte usCrankTicks;
    public UInt16 usPeriod;
    public UInt16 usAccTorque;
  }

  /// <summary>
  /// Slope, time and torque ticks are filled high byte first from the message.
  /// </summary>
  private struct CrankTorqueFrequencyPage
  {
    public byte ucCTFEventCount;
    public UInt16 usSlope10;
    public UInt16 usTime2000;
    public UInt16 usTorqueTicks;
  }
}
