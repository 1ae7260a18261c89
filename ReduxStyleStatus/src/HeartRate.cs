/*
 * Reads heart rate from byte 8 of each data page and damps sudden jumps. A reading is accepted at
 * once only when it is above 50 and differs from the last accepted value by less than a seventh of
 * that value. Otherwise it is counted, and the 7th consecutive rejected reading is accepted
 * anyway.
 */
using ANT_Managed_Library;
using System;
class HeartRate : ANTPlusChannel
{
    bool bSeenHeartRate = false;
    ushort usPreviousBPM;
    public struct HeartRatePage
    {
        public ushort usTime1024;
        public byte ucEventCount;
    }
    public byte ucBPM;
    byte hopcount = 0;

    public double heartRate = 0;
    /// <summary>
    /// Uses device type 0x78 and message period 8070; channelValue 0 selects the default channel 4.
    /// </summary>
    public HeartRate(ushort deviceNumber, byte transmitType,byte channelValue = 0)
    {
        _deviceTypeID = 0x78;
        _transmitType = transmitType;
        _messagePeriod = 8070;
        _deviceNumber = deviceNumber;
        if (channelValue == 0)
        {
            channelNum = 4;
        }
        else
        {
            channelNum = channelValue;
        }
    }
    public override void ANTPlueChannelResponse(ANT_Managed_Library.ANT_Response response)
    {
        if (UnassignChannelifChannelClose(response))
        {
            return;
        }
        ParseProductAndManuOfDataPage(response);
        ANTPlusTimeoutCheck(response);
        if (response.messageContents.Length == 9 || response.isExtended())
        {
            signalUpdate();
            ucBPM = response.messageContents[8];
            if (!bSeenHeartRate)
            {
                bSeenHeartRate = true;
                usPreviousBPM = ucBPM;
            }
            int bpmdiff = Math.Abs(ucBPM - usPreviousBPM);
            // For example, with a previous value of 70, a reading of 78 passes (8 × 7 = 56 < 70)
            // but 85 does not (15 × 7 = 105).
            if(ucBPM > 50 && (bpmdiff*7) < usPreviousBPM){
                heartRate = ucBPM;
                usPreviousBPM = ucBPM;
                hopcount = 0;
            }else{
                hopcount++;
                if(hopcount > 6){
                    heartRate = ucBPM;
                    usPreviousBPM = ucBPM;
                    hopcount = 0;
                }
            }
            countUpdate();
            if (!response.isExtended())
                CommonDataPageParse(response);
        }
    }
}
