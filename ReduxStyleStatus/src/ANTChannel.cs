/*
 * Holds the latest data from one ANT+ channel and reads power, heart rate, cadence or speed from
 * it. deviceTypeID decides which device class dummyChannel is cast to. Each reading returns 0 when
 * lastDatetime is more than 30 seconds old, or when the device type does not provide that value.
 */
using System;

public struct ANTChannel
{
    /// <summary>
    /// One 30-second limit is shared by all channels.
    /// </summary>
    private static TimeSpan limit = new TimeSpan(0, 0, 30);

    private bool tooOld()
    {
        return (DateTime.UtcNow - lastDatetime) > limit ? true : false;
    }

    public ushort deviceNumber;
    public byte deviceTypeID;
    public byte transmissionTypeID;
    public ushort manufacturerID;
    public ushort modelNumber;
    public ANTPlusChannel dummyChannel;
    /// <summary>
    /// Compared against DateTime.UtcNow, so it must be set in UTC. A default value makes every
    /// reading count as too old.
    /// </summary>
    public DateTime lastDatetime;

    public float GetPower()
    {
        if (tooOld())
        {
            return 0;
        }
        // Type 0x0B is read as BicylePower and 0x11 as FECEquipment. The cast assumes dummyChannel
        // really holds that class.
        if (deviceTypeID == 0x0B)
        {
            return (float)((BicylePower)dummyChannel).power;
        }
        else if (deviceTypeID == 0x11)
        {
            return ((FECEquipment)dummyChannel).insPower;
        }
        return 0f;
    }

    public float GetHeartRate()
    {
        if (tooOld())
        {
            return 0;
        }
        if (deviceTypeID == 0x78)
        {
            return (float)((HeartRate)dummyChannel).heartRate;
        }
        return 0;
    }

    public float GetCadence()
    {
        if (tooOld())
        {
            return 0;
        }
        if (deviceTypeID == 0x0B)
        {
            return (float)((BicylePower)dummyChannel).cadence;
        }
        else if (deviceTypeID == 0x7A)
        {
            return (float)((BicyleCadence)dummyChannel).candance;
        }
        else if (deviceTypeID == 0x79)
        {
            return (float)((BicyleSpeedCadence)dummyChannel).candance;
        }
        return 0;
    }

    public float GetSpeed()
    {
        if (tooOld())
        {
            return 0;
        }
        if (deviceTypeID == 0x79)
        {
            return (float)((BicyleSpeedCadence)dummyChannel).speed;
        }
        else if (deviceTypeID == 0x7B)
        {
            return (float)((BicyleSpeed)dummyChannel).speed;
        }
        return 0;
    }
}
