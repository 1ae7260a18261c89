/*
 * Decodes combined speed-and-cadence messages into a cadence in revolutions per minute and a wheel
 * speed in revolutions per second. Each message carries four little-endian 16-bit counters in
 * bytes 1-8: cadence event time, crank revolutions, speed event time and wheel revolutions. Each
 * message's counters are compared with the previous ones through GetDifference, and the new values
 * are stored for the next call. When the counters stop moving, a run of unchanged messages
 * eventually forces the value to 0.
 */
using ANT_Managed_Library;
using System;
class BicyleSpeedCadence : ANTPlusChannel
{

    struct SpeedCadencePage
    {
        public ushort usCadenceEventTime;
        public ushort usCadenceRevolution;
        public ushort usSpeedEventTime;
        public ushort usSpeedRevolution;
    }

    bool bSeenSpeedCadence = false;
    ushort usPervCadenceEventTime;
    ushort usPervCadenceRevolution;
    ushort usPervSpeedEventTime;
    ushort usPervSpeedRevolution;
    public double candance = 0;
    public double speed = 0;
    byte valcount2 = 0;
    /// <summary>
    /// Uses device type 0x79 and message period 8086; channelValue 0 selects the default channel 6.
    /// </summary>
    public BicyleSpeedCadence(ushort deviceNumber, byte transmitType, byte channelValue = 0)
    {
        _deviceTypeID = 0x79;
        _transmitType = transmitType;
        _messagePeriod = 8086;
        _deviceNumber = deviceNumber;
        if (channelValue == 0)
        {
            channelNum = 6;
        }else{
            channelNum = channelValue;
        }
    }
    

    public override void ANTPlueChannelResponse(ANT_Managed_Library.ANT_Response response)
    {
        if (UnassignChannelifChannelClose(response))
        {
            return;
        }
        ANTPlusTimeoutCheck(response);
        ParseProductAndManuOfDataPage(response);
        // A 9-byte message or an extended message is taken as a data page; the counters are read
        // from bytes 1-8 in both cases.
        if (response.messageContents.Length == 9 || response.isExtended())
        {
            signalUpdate();
            SpeedCadencePage scpg = new SpeedCadencePage();
            scpg.usCadenceEventTime = (ushort)(response.messageContents[1] | (response.messageContents[2] << 8));
            scpg.usCadenceRevolution = (ushort)(response.messageContents[3] | (response.messageContents[4] << 8));
            scpg.usSpeedEventTime = (ushort)(response.messageContents[5] | (response.messageContents[6] << 8));
            scpg.usSpeedRevolution = (ushort)(response.messageContents[7] | (response.messageContents[8] << 8));

            // The first page seeds the previous counters, so its differences are all 0 and no
            // value is computed from it.
            if (!bSeenSpeedCadence)
            {
                
                bSeenSpeedCadence = true;
                usPervCadenceEventTime = scpg.usCadenceEventTime;
                usPervCadenceRevolution = scpg.usCadenceRevolution;
                usPervSpeedEventTime = scpg.usSpeedEventTime;
                usPervSpeedRevolution = scpg.usSpeedRevolution;

            }
            
            ushort cadencetimediff = GetDifference(scpg.usCadenceEventTime, usPervCadenceEventTime);
            ushort cadencerevs = GetDifference(scpg.usCadenceRevolution, usPervCadenceRevolution);
            ushort speedtimediff = GetDifference(scpg.usSpeedEventTime, usPervSpeedEventTime);
            ushort speedrevs = GetDifference(scpg.usSpeedRevolution, usPervSpeedRevolution);
        

            usPervCadenceEventTime = scpg.usCadenceEventTime;
            usPervCadenceRevolution = scpg.usCadenceRevolution;
            usPervSpeedEventTime = scpg.usSpeedEventTime;
            usPervSpeedRevolution = scpg.usSpeedRevolution;
           
            if(cadencetimediff > 0){
                
                // Event times are in 1/1024 s. For example, 2 revolutions over 1024 ticks gives 2
                // / 1024 × 1024 × 60 = 120 rpm.
                candance = ((double)cadencerevs / (double)cadencetimediff) * 1024 * 60;
                candance = Math.Round(candance, 2);
                valcount = 0;
            }else if(cadencerevs == 0){
                
                if(valcount > 12){
                    candance = 0;
                }
                valcount++;
            }



            
            if(speedtimediff > 0){
                
                // This is wheel revolutions per second, not a road speed. For example, 3
                // revolutions over 1536 ticks gives 2.0.
                speed = ((double)speedrevs / (double)speedtimediff) * 1024;
                speed = Math.Round(speed, 2);
                valcount2 = 0;
            }else if(speedrevs == 0){
                
                if(valcount2 > 12){
                    speed = 0;
                }
                valcount2++;
            }

            countUpdate();
            if (!response.isExtended())
                CommonDataPageParse(response);
        }
    }
}
