// Stand-in for UnityEngine.SocialPlatforms as the game names it: ILocalUser, a field type only.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
    }
}
