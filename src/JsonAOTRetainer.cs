using UnityEngine;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json;

/*
 This class exists purely to retain specific NewtonJson generic types during Unity IL2CPP compilation
 due to AOT (Ahead of Time) restrictions of non-.Net runtime compilers. AOT compilers do not support
 dynamic generation of code, and will have issues with missing source code for generic parameters.

 See: https://docs.unity3d.com/2018.4/Documentation/Manual/ScriptingRestrictions.html

 ** This class need not and should not ever to included in any DLLs built outside of Unity. **
*/
public class JsonAOTRetainer : MonoBehaviour 
{
    /// <summary>
    /// These calls matter only because they place the generic instantiations in compiled code for
    /// IL2CPP. Dropping a line can break JSON handling of that type in AOT builds. EnsureList
    /// covers List&lt;T&gt; separately from T.
    /// </summary>
    void Start ()
    {
        AotHelper.EnsureType<Newtonsoft.Json.Converters.StringEnumConverter>();
        AotHelper.EnsureType<SharedSDKUtils.DeckValidation.DeckRuleConverter>();
        AotHelper.EnsureType<SharedLogicUtils.Config.Models.UploadValueDocumentEntry>();
        AotHelper.EnsureList<SharedLogicUtils.Config.Models.UploadValueDocumentEntry>();
        AotHelper.EnsureType<SharedLogicUtils.source.DataTypes.DeckRecipe>();
        AotHelper.EnsureList<SharedLogicUtils.source.DataTypes.DeckRecipe>();
        AotHelper.EnsureList<DeckValidationManager.GrantItem>();
    }
}
