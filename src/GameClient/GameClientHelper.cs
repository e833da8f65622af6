/*
 * Returns the shared client's user id only while it is connected with no connection attempt under
 * way; otherwise it returns null.
 */
namespace GameClient
{
	public static class GameClientHelper
	{
		public static string CurrentUserId {
			get {
				if ((GameClient.Current.IsConnected) &&
					(GameClient.Current.ConnectionState == ConnectionState.NotConnecting)) {
					return GameClient.Current.UserId;
				} else {
					return null;
				}
			}
		}
	}
}
