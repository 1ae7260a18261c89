/*
 * Writes a fixed set of user and device fields (user id, app version, OS, graphics, processor,
 * memory) into a LitJson writer so crash reports share the same basic header. InitBasicStruct
 * writes only name/value pairs, so the caller must open the JSON object before calling it and
 * close it afterwards.
 */
using System;
using LitJson;
using UnityEngine;

namespace CrashJsonBuilder
{
    public class Helper
    {
        public static void InitBasicStruct(JsonWriter w)
        {
            w.WritePropertyName("uid");
            // The id is cast to Int64 so LitJson emits it as a long. GameController.manager and
            // its userInfo must already be set when a crash report is built.
            w.Write((Int64) GameController.manager.userInfo.id);

            w.WritePropertyName("version");
            w.Write(Application.version);

            w.WritePropertyName("os");
            w.Write(SystemInfo.operatingSystem);

            w.WritePropertyName("graphics");
            w.Write("graphicsDeviceName:" + SystemInfo.graphicsDeviceName +
                    ";graphicsDeviceVersion:" + SystemInfo.graphicsDeviceVersion +
                    ";");

            w.WritePropertyName("processer");
            w.Write(
                $"processorType:{SystemInfo.processorType};processorFrequency:{SystemInfo.processorFrequency};processorCount:{SystemInfo.processorCount}");

            w.WritePropertyName("systemMem");
            w.Write(SystemInfo.systemMemorySize);

            w.WritePropertyName("graphicsMem");
            w.Write(SystemInfo.graphicsMemorySize);
        }
    }
}
