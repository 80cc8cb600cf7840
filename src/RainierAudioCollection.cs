/*
 * Audio collection whose bank names are its _requiredBanks list; GetSoundBank loads a listed bank
 * from the asset bundle named after it, falling back to Resources.
 */
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Audio.API;
using UnityEngine;

public abstract class RainierAudioCollection : AbstractAudioCollection
{
    public override List<string> GetSoundBankNames()
    {
        return _requiredBanks;
    }

    public override TextAsset GetSoundBank(string byName, out GetSoundBankResult resultCode)
    {
        TextAsset track = null;
        if (_requiredBanks.Contains(byName))
        {
            ReturnCodes errorCode;
            track = AssetBundleManager.instance.LoadAssetFromAssetBundle<TextAsset>(byName, byName, out errorCode, "");
            if (errorCode != ReturnCodes.SUCCESS)
            {
                track = Resources.Load<TextAsset>(byName);
                // Success if Resources had it, Error if neither source did; unlisted names report
                // NotRegistered and return null.
                resultCode = track ? GetSoundBankResult.Success : GetSoundBankResult.Error;
            }
            else
            {
                resultCode = GetSoundBankResult.Success;
            }
        }
        else
        {
            resultCode = GetSoundBankResult.NotRegistered;
        }

        return track;
    }
}
