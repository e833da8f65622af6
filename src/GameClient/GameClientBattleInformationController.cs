/*
 * Reports the start and end of a match through the shared GameClient and relays the replies for
 * those two commands to UnityEvents wired in the inspector. Sending and receiving are decoupled:
 * the Start methods return at once, and the reply later arrives through HandleGameClientEvent.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientBattleInformationController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent gameStartHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent gameEndHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		/// <summary>
		/// Every value, including the usedSkills array, is passed to GameClient unchanged, with no
		/// checks here.
		/// </summary>
		public void StartSendingEndGame(int map, int mode, int result, int gem, int gold, int wood, int stone, int[] usedSkills)
		{
			gameClient.StartSendingGameEnd (map, mode, result, gem, gold, wood, stone, usedSkills);
		}

		public void StartSendingStartGame(int map, int mode)
		{
			gameClient.StartSendingGameStart (map, mode);
		}

		#region implemented abstract members of GameClientControllerBase

		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				switch (argument.Message) {
				case GameClient.ExtensionCommands.GameStart:
					{
						gameStartHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.GameEnd:
					{
						gameEndHandler.Invoke (argument.DataObject as string);
					}
					break;
				}
			}
		}
		#endregion

	}
}
