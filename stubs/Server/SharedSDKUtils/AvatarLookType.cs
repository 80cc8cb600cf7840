// Stand-in for the shared SDK library: avatar body look.
namespace SharedSDKUtils
{
    public enum AvatarLookType
    {
        Male,
        Female,
        MALE = Male
    }
}
