// Stand-in for the Google Play Games plug-in, a sign-in service that is not rebuilt: the signed-in player
// that the host hands to Social.localUser.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public string Email;
	}
}
