/*
 * Startup manager that raises an error when the device fails the minimum OS check. Windows players
 * always pass, and every other platform goes through the macOS parse, which reads the digit groups
 * of the OS string as major, minor and patch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class SupportedDeviceManager : ManagerSingleton<SupportedDeviceManager>
{
    public override List<Type> Dependencies
    {
        get
        {
            return new List<Type> { typeof(LoginManager) };
        }
    }

    protected override IEnumerator Initialize()
    {
        // The header is set on every run and the error string only when the check fails.
        errorHeader = "app_device_unsupported";
        if (IsDeviceSupported() == false)
        {
            hasError = true;
            errorString = "app_specs_min";
        }
        yield break;
    }

    public bool IsDeviceSupported()
    {
        return Application.platform == RuntimePlatform.WindowsPlayer ? IsWindowsVersionSupported() : IsMacOSVersionSupported();
    }

    private bool IsWindowsVersionSupported()
    {
        return true;
    }

    private bool IsMacOSVersionSupported()
    {
        // 1 means undecided, 0 supported and int.MaxValue unsupported; the loop stops once it
        // leaves 1.
        int supportState = 1;
        // Splitting on non-digit runs gives an empty first entry for the text prefix, removed
        // below; "Mac OS X 10.15.7" leaves 10, 15, 7.
        string[] osVersionData = System.Text.RegularExpressions.Regex.Split(SystemInfo.operatingSystem, @"\D+");
        List<string> versionParts = new List<string>(osVersionData);
        if (versionParts.Count == 0) { return false; }

        for (int i = versionParts.Count - 1; i >= 0; i--)
        {
            if (string.IsNullOrEmpty(versionParts[i])) { versionParts.RemoveAt(i); }
        }

        for (int i = 0; i < versionParts.Count; i++)
        {
            if (supportState == 1)
            {
                // Int32.Parse throws OverflowException on a digit group too large for an int.
                int versionNumber = Int32.Parse(versionParts[i]);
                switch (i)
                {
                    // Major below 10 fails, above 10 passes at once, and exactly 10 defers to the
                    // minor.
                    case 0:
                        if (versionNumber < 10)
                        {
                            supportState = int.MaxValue;
                        }
                        else if (versionNumber > 10)
                        {
                            supportState = 0;
                        }
                        break;
                    // For major 10, minor 14 or more passes and less fails: 10.15.7 passes,
                    // 10.13.6 fails.
                    case 1:
                        if (versionNumber < 14)
                        {
                            supportState = int.MaxValue;
                        }
                        else
                        {
                            supportState = 0;
                        }
                        break;
                    case 2:
                        break;
                    default:
                        if (supportState == 1)
                        {
                            supportState = int.MaxValue;
                        }
                        break;
                }
            }
            if (supportState != 1)
            {
                break;
            }
        }

        // A string with major 10 and no minor ends undecided and so returns false.
        return supportState == 0;

    }
}
