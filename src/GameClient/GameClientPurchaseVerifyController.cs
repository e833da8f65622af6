/*
 * Forwards a purchase check, given a platform code, a verification string and a gem amount, to the
 * shared GameClient. It hands the InAppPurchaseVerification response payload to
 * verificationHandler.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientPurchaseVerifyController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent verificationHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		public void StartVerification (int platform, string verificationString, int amountOfGem)
		{
			gameClient.StartPurchaseVerification (platform, verificationString, amountOfGem);
		}

		#region implemented abstract members of GameClientControllerBase
		/// <summary>
		/// A payload that is not a string reaches listeners as null.
		/// </summary>
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				if (argument.Message == GameClient.ExtensionCommands.InAppPurchaseVerification) {
					verificationHandler.Invoke (argument.DataObject as string);
				}
			}
		}
		#endregion
	}
}
