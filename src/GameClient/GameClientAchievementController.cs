/*
 * Exposes three achievement requests to scene objects and turns the matching server replies into
 * UnityEvents wired in the inspector. Each Start method only forwards to the shared GameClient, so
 * its result arrives later. That result comes through HandleGameClientEvent, which keeps only
 * extension responses and picks a handler by the command name in Message.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientAchievementController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent allAchievementsDataRecievedHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent numberOfUnclaimedAchievementsHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent achievementClaimationHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		public void StartGettingAllAchievementsData ()
		{
			gameClient.StartGettingAllAchievementsData ();
		}

		public void StartGettingNumberOfUnclaimedAchievements ()
		{
			gameClient.StartGettingNumberOfUnclaimedAchievements ();
		}

		public void StartClaimingAchievement (int achievementId)
		{
			gameClient.StartClaimingAchievement (achievementId);
		}

		#region implemented abstract members of GameClientControllerBase

		/// <summary>
		/// Responses whose Message names no achievement command are ignored here. A DataObject that
		/// is not a string reaches listeners as null.
		/// </summary>
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				switch (argument.Message) {
				case GameClient.ExtensionCommands.AchievementStatus:
					{
						allAchievementsDataRecievedHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.AchievementStatusLite:
					{
						numberOfUnclaimedAchievementsHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.AchievementClaimation:
					{
						achievementClaimationHandler.Invoke (argument.DataObject as string);
					}
					break;
				}
			}
		}
		#endregion
	}
}
