/*
 * Builds the launch telemetry event by filling its Data map with a constant advertising ID,
 * memory, graphics, screen and processor details, and OS fields split from the telemetry
 * component's operating-system string. GetOperatingSystemData returns name, vendor, type and
 * version in that order, and the constructor stores all but the name.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Telemetry;
using UnityEngine;

public class AppLaunchEvent : TelemetryEvent
{
    public AppLaunchEvent()
    {
        EventPriorityLevel = Verbosity.Monetization;
        Data["idfa"] = GetAdvertisingID();
        Data["system_memory_size"] = SystemInfo.systemMemorySize;
        Data["graphics_device"] = SystemInfo.graphicsDeviceName;
        Data["graphics_memory"] = SystemInfo.graphicsMemorySize;
        Data["screen_width"] = Screen.width;
        Data["screen_height"] = Screen.height;
        Data["processor_type"] = SystemInfo.processorType;

        // Indices 1 to 3 are vendor, type and version; an empty OS string still gives four
        // entries, all empty.
        string[] operatingSystemData = GetOperatingSystemData();
        Data["os_vendor"] = operatingSystemData[1];
        Data["os_type"] = operatingSystemData[2];
        Data["os_version"] = operatingSystemData[3];
    }

    public override string Name { get { return "AppLaunch"; } }

    private static string GetAdvertisingID()
    {
        return "Unknown";
    }

    private static string[] GetOperatingSystemData()
    {
        // Splitting on single spaces leaves empty entries where spaces repeat; the loop drops
        // them.
        string[] osDataFull = TelemetryComponent.GetOperatingSystem().Split(' ');
        List<string> osWords = new List<string>();
        foreach (string word in osDataFull)
        {
            if (word != "")
            {
                osWords.Add(word);
            }
        }

        if (osWords.Count == 0) { return new string[] { "", "", "", "" }; }

        //The first data entry is always the OS name.
        var osName = osWords[0];
        string osVendor;
        // Vendor comes from the first word only, so "iPhone" and "Mac" share one vendor and any
        // unlisted name maps to "Other".
        switch (osName)
        {
            case "Windows":
                osVendor = "Microsoft";
                break;
            case "Android":
                osVendor = "Google";
                break;
            case "iPhone":
            case "Mac":
                osVendor = "Apple";
                break;
            default:
                osVendor = "Other";
                break;
        }

        //OS type
        string osType = "";
        // Type keeps every word without a dot or dash, so "Windows 10 (10.0.19041) 64bit" gives
        // "Windows 10 64bit".
        foreach (string word in osWords)
        {
            if (!word.Contains(".") && !word.Contains("-"))
            {
                osType += word + " ";
            }
        }
        osType = osType.Trim();

        // Version
        int versionIndex = 2;
        // Mac strings carry one more word before the version, so "Mac OS X 10.15.7" reads index 3,
        // "10.15.7"; the Windows example reads index 2, "(10.0.19041)", which the trim turns into
        // "10.0.19041".
        if (osName == "Mac")
        {
            versionIndex = 3;
        }
        string osVersion = (osWords.Count > versionIndex ? osWords[versionIndex] : "");
        osVersion = osVersion.Trim('(', ')', ' ');

        String[] returnList = { osName, osVendor, osType, osVersion };
        return returnList;
    }
}
