/*
 * Sends a gift code string through the shared GameClient and passes the GiftCode extension
 * response payload to gifCodeResultHandler. Every other event is ignored.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientGiftCodeController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent gifCodeResultHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		public void StartSendingGiftCode (string giftCode)
		{
			gameClient.StartSendingGiftCode (giftCode);
		}

		#region implemented abstract members of GameClientControllerBase

		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				if (argument.Message == GameClient.ExtensionCommands.GiftCode) {
					gifCodeResultHandler.Invoke (argument.DataObject as string);
				}
			}
		}
		#endregion
	}
}
