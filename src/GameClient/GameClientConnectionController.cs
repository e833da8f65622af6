/*
 * Raises connectionLostHandler whenever the shared GameClient reports ConnectionLost, passing the
 * event's Message rather than its DataObject.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientConnectionController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent connectionLostHandler = new GameClientControllerBase.GameClientControllerEvent ();

		#region implemented abstract members of GameClientControllerBase
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ConnectionLost) {
				connectionLostHandler.Invoke (argument.Message);
			}
		}
		#endregion

	}
}
