/*
 * Keeps up to 16 ANT USB devices behind a lazily created singleton. instance() builds it and opens
 * slot 0, initDevice opens other slots, and channels get their ANT_Channel through getChannel with
 * the same slot index. Each slot has a connectionLost flag that starts true, is cleared when
 * initDevice completes, and is set again by the serial-error handler; isAvailable combines that
 * flag with a non-null slot. Device responses are only formatted and written to the console, and
 * release() shuts down one slot or all of them.
 */
using ANT_Managed_Library;
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ANTPlusDevice
{
    private static volatile ANTPlusDevice _instance = null;
    private static readonly object lockHelper = new object();
    private static readonly object deviceLockHelper = new object();
    /// <summary>
    /// The idx used by every method is an index into this array, 0 to 15; other values throw
    /// IndexOutOfRangeException.
    /// </summary>
    private ANT_Device[] antDevices = new ANT_Device[16]; // Define and instantiate an ANT_Device object

    /// <summary>
    /// Starts true so isAvailable reports false for any slot that initDevice never completed.
    /// </summary>
    private bool[] connectionLost = { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };
    /// <summary>
    /// Installed as network key 0, the network on which transfer() assigns channels.
    /// </summary>
    private byte[] networkKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary>
    /// Reached only through instance(), so creating the singleton also opens slot 0.
    /// </summary>
    private ANTPlusDevice()
    {
        initDevice(0);
    }

    /// <summary>
    /// Builds the singleton without opening any device; used by force_instance.
    /// </summary>
    private ANTPlusDevice(bool _dummy)
    {
        
    }

    /// <summary>
    /// Does nothing when the slot is already filled, and swallows failures. If the constructor
    /// throws, the slot stays null. If a later step throws, the slot keeps the device while
    /// connectionLost stays true, so isAvailable returns false and later calls for that index do
    /// nothing.
    /// </summary>
    public void initDevice(int idx = 0)
    {
        if (antDevices[idx] == null)
        {
            lock (deviceLockHelper)
            {
                try
                {
                    antDevices[idx] = new ANT_Device();
                    antDevices[idx].ResetSystem();
                    antDevices[idx].deviceResponse += new ANT_Device.dDeviceResponseHandler(ANTPlusdeviceResponse);
                    // The lambda captures idx, so each handler marks only its own slot; other
                    // non-critical errors are only logged.
                    antDevices[idx].serialError += new ANT_Device.dSerialErrorHandler((sender,code,isCritical)=>
                    {
                        if (code == ANT_Device.serialErrorCode.DeviceConnectionLost || isCritical)
                        {
                            Debug.Log("Device Lost " + idx);
                                    connectionLost[idx] = true;
                        }
                        else { 
                            Debug.LogError(code.ToString()+isCritical.ToString());
                        }    
                            });
                    antDevices[idx].setNetworkKey(0, networkKey);
                    // Reached only when every step above succeeded.
                    connectionLost[idx] = false;
                }
                catch {
                }
            }
        }
    }

    /// <summary>
    /// Double-checked locking on the volatile field, so the constructor, and with it the opening of
    /// slot 0, runs once.
    /// </summary>
    public static ANTPlusDevice instance()
    {
        if (_instance == null)
        {
            lock (lockHelper)
            {
                if (_instance == null)
                {
                    _instance = new ANTPlusDevice();
                }
            }
        }
        return _instance;
    }

    /// <summary>
    /// Takes no lock and opens no device; if it runs first, instance() later returns this object
    /// and slot 0 stays closed until initDevice(0) is called.
    /// </summary>
    public static ANTPlusDevice force_instance()
    {
        if (_instance == null)
        {
            _instance = new ANTPlusDevice(false);
        }
        return _instance;
    }

    public bool isAvailable(int idx = 0)
    {
        if (antDevices[idx] != null && !ConnectionLost(idx))
        {
            return true;
        }
        return false;
    }

    public bool ConnectionLost(int idx = 0)
    {
        return connectionLost[idx];
    }

    public ANT_Device getDevice(int idx = 0)
    {
        return antDevices[idx];
    }

    /// <summary>
    /// Any failure, including an empty slot, becomes a generic exception that names the slot index.
    /// </summary>
    public ANT_Channel getChannel(byte channelNum, int idx = 0)
    {
        try
        {
            return antDevices[idx].getChannel(channelNum);
        }
        catch (Exception)
        {
            throw new Exception("Channel Initial fail! " + idx);
        }
    }
    void debug(string msg)
    {
        Console.WriteLine(msg);
    }

    /// <summary>
    /// Wired up in initDevice; it only decodes the response and writes it to the console.
    /// </summary>
    void ANTPlusdeviceResponse(ANT_Response response)
    {
        
        debug(decodeDeviceResponse(response));
    }

    /// <summary>
    /// For event messages, names the message ID in byte 1 and the channel in byte 0, and adds the
    /// event name unless it is TX completed; other responses are named by their ID.
    /// </summary>
    string decodeDeviceResponse(ANT_Response response)
    {
        String strResponse = "Device: ";
        if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.EVENT_0x40)
        { // ANT message response, decode it
            strResponse += ((ANT_ReferenceLibrary.ANTMessageID)response.messageContents[1]).ToString() + ", Ch:" + response.messageContents[0];
            if (response.messageContents[2] != (int)ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05)
                strResponse += System.Environment.NewLine + ((ANT_ReferenceLibrary.ANTEventID)response.messageContents[2]).ToString();
        }
        else
        {   // Response other then an ANT message
            strResponse += ((ANT_ReferenceLibrary.ANTMessageID)response.responseID).ToString();
        }

        strResponse += System.Environment.NewLine + "::" +
            Convert.ToString(response.responseID, 16) + ", " + BitConverter.ToString(response.messageContents) + System.Environment.NewLine;

        return strResponse;
    }


    /// <summary>
    /// A negative idx shuts down all 16 slots in order; any exception is swallowed and, inside the
    /// loop, also skips the remaining slots. connectionLost is not reset here.
    /// </summary>
    public void release(int idx = -1)
    {
        try
        {
            if (idx < 0) {
                for (int i = 0;i < antDevices.Length;i++) {
                    ANT_Device.shutdownDeviceInstance(ref antDevices[i]);
                }
            }
            else
            {
                ANT_Device.shutdownDeviceInstance(ref antDevices[idx]);
            }
            
        }
        catch { }
    }
}
