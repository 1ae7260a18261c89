/*
 * Decodes fitness-equipment data pages into speed, cadence and average power, and builds the
 * 8-byte control pages that set a trainer's resistance mode or user profile. Page 0x10 gives
 * speed; page 0x19 gives cadence and an accumulated-power counter. Average power is the change in
 * that counter divided by the change in the event count since the previous 0x19 page. Each control
 * method packs its fields in ANT+ units, fills unused bytes with 255 and sends the result through
 * sendAckData.
 */
using ANT_Managed_Library;
using System;
using UnityEngine;
class FECEquipment : ANTPlusChannel
{
    public double speed = 0;
    public double caloricBurnRate = 0;
    public ushort calories = 0;
    public ushort cadence = 0;
    public ushort accPower = 0;
    public ushort insPower = 0;
    public ushort insCadence = 0;
    struct us0x19Page
    {
        public byte ucEventCount;
        public ushort usAcumPower;
    }
    bool bSeenPage;
    byte ucPrevEventCount;
    ushort usPrevAcumPower;

    /// <summary>
    /// Uses device type 17 and message period 8192; channelValue 0 selects the default channel 1.
    /// </summary>
    public FECEquipment(ushort deviceNumber, byte transmitType, byte channelValue = 0){
        _deviceTypeID = 17;
        _transmitType = transmitType;
        _messagePeriod = 8192;
        _deviceNumber = deviceNumber;
        if (channelValue == 0){

            channelNum = 1;

        }
        else
        {
            channelNum = channelValue;
        }
    }

    public override void ANTPlueChannelResponse(ANT_Managed_Library.ANT_Response response){
        if (UnassignChannelifChannelClose(response))
        {
            return;
        }
        ANTPlusTimeoutCheck(response);
        if (response.messageContents.Length == 9 || response.isExtended())
        {
            signalUpdate();
            if (response.messageContents[1] == 0x10){
                // Bytes 5-6 hold speed in 0.001 m/s; multiplying by 3.6 gives km/h. For example,
                // 5000 gives 5 m/s, which is 18 km/h.
                speed = round((response.messageContents[5] | (response.messageContents[6] << 8)) * 0.001 * 3.6);
            }
            else if (response.messageContents[1] == 0x19)
            {
                // A 0x19 page with byte 6 at 255 and the low nibble of byte 7 at 15 is dropped
                // whole: the counters, countUpdate and the common-page parse are all skipped.
                if (response.messageContents[6] == 255 && ((response.messageContents[7] & 0x0f) == 15))
                {
                    return;
                }
                // A cadence byte of 0xFF leaves the last insCadence in place.
                if (response.messageContents[3] != 0xff)
                {
                    insCadence = response.messageContents[3];
                }
                accPower = (ushort)(response.messageContents[4] | (response.messageContents[5] << 8));
                us0x19Page Pg;
                Pg.ucEventCount = response.messageContents[2];
                Pg.usAcumPower = accPower;
                // The first 0x19 page only seeds the previous counters, so it yields no power.
                if (!bSeenPage)
                {
                    bSeenPage = true;
                    ucPrevEventCount = Pg.ucEventCount;
                    usPrevAcumPower = Pg.usAcumPower;
                }

                byte EventCountDifference = GetDifference(Pg.ucEventCount, ucPrevEventCount);
                ushort AcumPowerDifference = GetDifference(Pg.usAcumPower, usPrevAcumPower);


                ucPrevEventCount = Pg.ucEventCount;
                usPrevAcumPower = Pg.usAcumPower;
                if (EventCountDifference > 0)
                {
                    // For example, accumulated power going from 1000 to 1600 over event counts 10
                    // to 13 gives 600 / 3 = 200 W. Results of 3000 or more are ignored without
                    // resetting valcount.
                    ushort pw = (ushort)(AcumPowerDifference / (ushort)EventCountDifference);
                    if (pw < 3000)
                    {
                        insPower = pw;
                        valcount = 0;
                    }
                }
                else if (AcumPowerDifference == 0)
                {
                    if (valcount > 12)
                    {
                        insPower = 0;
                    }
                    valcount++;
                }
                countUpdate();
            }

            if (!response.isExtended()){
                CommonDataPageParse(response);
            }
        }
    }




    //阻力模式1:基本阻力
    public bool basicResistance(ushort resistance){
        // The last byte holds twice the requested value, e.g. 50 becomes 100; the byte cast keeps
        // only the low 8 bits.
        ushort value = (ushort)(resistance * 2);
        byte[] buffer = {48, 255, 255, 255, 255, 255, 255, (byte)value};
        return sendAckData(buffer);
    }
    //阻力模式2:目标功率
    public bool targetPower(double power, double cad){
        // Target cadence goes in byte 1 only when above 1; otherwise it is sent as 0xFF.
        byte ucvalue = 0xFF;
        if (cad > 1)
        {
            ucvalue = (byte)cad;
        }
        // Power is sent in 0.25 W units, little-endian in bytes 6-7. For example, 250 W becomes
        // 1000, sent as 0xE8, 0x03.
        ushort pw = (ushort)(power * 4);
        byte[] buffer = { 49, ucvalue, 255, 255, 255, 255, (byte)(0xFF & pw), (byte)((0xFF00&pw) >> 8) };
        return sendAckData(buffer);
    }
    //阻力模式3: 坡度
    public bool trackResistance(double grade){
        // Grade is sent in 0.01 units offset by 20000, in bytes 5-6. For example, 2.5 becomes
        // 20250, sent as 0x1A, 0x4F, and -3 becomes 19700.
        ushort value = (ushort)(grade * 100 + 20000);
        byte[] buffer = {51, 255, 255, 255, 255, (byte)(255&value), (byte)((0xFF00 &value) >> 8), 255};
        return sendAckData(buffer);
    }
    //阻力模式4:风阻力
    public bool windResistance(double coefficient, byte windSpeed, double draftingFactor)
    {
        // The coefficient is sent in 0.01 steps, e.g. 0.5 becomes 50, and a negative coefficient
        // is sent as 0xFF. Wind speed goes in unchanged, and the drafting factor is also in 0.01
        // steps, e.g. 1.0 becomes 100.
        byte xcvalue = (byte)(coefficient / 0.01);
        if (coefficient < 0)
        {
            xcvalue = 0xff;
        }
        byte ycvalue = (byte)(draftingFactor/0.01);
        byte[] buffer = { 50, 255, 255, 255, 255, xcvalue, windSpeed, ycvalue};
        return sendAckData(buffer);
    }
    //用户设备信息
    public bool profile(double userWeight, double bicycleWeight, double wheelDiameter, double gearRatio){
        // User weight is in 0.01 kg, e.g. 75 becomes 7500, sent as 0x4C, 0x1D. Bicycle weight is
        // in 0.05 kg and split across bytes 4-5: 10 kg becomes 200 (0x0C8), so byte 4 is 0x8F and
        // byte 5 is 0x0C. Wheel diameter is sent whole, and gear ratio in 0.03 steps.
        ushort uvalue = (ushort)(userWeight * 100);
        ushort vvalue = (ushort)(bicycleWeight * 20);
        byte wvalue = (byte)wheelDiameter;
        byte svalue = (byte)(gearRatio/0.03);
        byte[] buffer = { 55, (byte)(0xFF & uvalue), (byte)((0xFF00&uvalue) >> 8), (byte)255, (byte)(0x0F | (vvalue & 0x0F) << 4 ), (byte)((vvalue & 0xFF0) >> 4), wvalue, svalue};
        UnityEngine.Debug.Log(BitConverter.ToString(buffer));
        return sendAckData(buffer);
    }
}
