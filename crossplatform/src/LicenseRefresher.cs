using System;
using System.Globalization;
using System.Net;
using syrinex.logger;
using syrinex.util.common;

/// <summary>
/// This device's licence (AppServices.LicenseRefresher). Only the licence server's answer about the device makes the
/// licence valid: a code the user enters is sent to it as it is, and nothing here makes or accepts a key of its own.
/// TryDecodeKey only reads a code's number and hash for the code page's own check.
/// </summary>
internal class LicenseRefresher
{
    private volatile bool isValid;

    private static string DeviceGuid => LocalSettingsStore.LoadSettings().Item3;

    /// <summary>A code is 24 hex digits in groups of four: the first eight are its number, the next eight its hash.</summary>
    internal bool TryDecodeKey(string code, out int keyNumber, out int keyHash)
    {
        keyNumber = 0;
        keyHash = 0;
        string digits = code.Replace("-", "");
        return digits.Length == 24 && long.TryParse(digits.Substring(16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _)
            && int.TryParse(digits.Substring(0, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out keyNumber)
            && int.TryParse(digits.Substring(8, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out keyHash);
    }

    /// <summary>Asks the licence server to license this device with the name and code; returns its refusal, or null.</summary>
    internal string ActivateKey(string name, string code)
    {
        try
        {
            string request = WebHelpers.SerializeJson(new DeviceNameCodeRequest { deviceId = DeviceGuid, name = name, code = code });
            FullStatusResponse answer = WebHelpers.DeserializeJson<FullStatusResponse>(WebHelpers.PostWithRetry("license/activate", request).ReadAsString());
            isValid = answer.status == 1;
            return answer.errorText;
        }
        catch (WebException ex)
        {
            Logger.Info2(Logger.GetLogPrefix(), "Licence not activated", ex);
            using (var response = (HttpWebResponse)ex.Response)
                return response?.GetResponseHeader(ServiceConstants.ConfigFileName) ?? ex.Message;
        }
    }

    /// <summary>Checks the licence again now, on its own thread.</summary>
    internal void WakeUp()
    {
        ThreadUtils.StartBackgroundThread("LicenseRefresh", ProcessStoredLicense);
    }

    /// <summary>Asks the licence server whether this device's licence holds; no answer, or a refusal, means it does not.</summary>
    internal void ProcessStoredLicense()
    {
        try
        {
            string request = WebHelpers.SerializeJson(new DeviceIdRequest { deviceId = DeviceGuid });
            LicenseStatusResponse answer = WebHelpers.DeserializeJson<LicenseStatusResponse>(WebHelpers.PostWithRetry("license/status", request).ReadAsString());
            isValid = answer.status == 1;
        }
        catch (WebException ex)
        {
            Logger.Info2(Logger.GetLogPrefix(), "Licence not confirmed", ex);
            isValid = false;
        }
    }

    internal bool IsLicenseValid() => isValid;

    /// <summary>A stored subscription runs while the licence server confirms it and its end (tick, Unix seconds) is ahead.</summary>
    internal DownloadPhase GetTrialPhase(string signature, long tick)
    {
        if (isValid && !string.IsNullOrEmpty(signature) && tick > UnixTime.Now())
            return DownloadPhase.InProgress;
        return DownloadPhase.Completed;
    }
}
