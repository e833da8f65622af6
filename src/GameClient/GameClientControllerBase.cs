/*
 * Common base for the controllers: each instance registers with GameClient.Current in Awake,
 * unregisters in OnDestroy, and receives events through HandleGameClientEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace GameClient
{
	public abstract class GameClientControllerBase : MonoBehaviour
	{
		[Serializable]
		public class GameClientControllerEvent : UnityEvent<string>
		{
		}

		protected GameClient gameClient = GameClient.Current;

		/// <summary>
		/// Shared by all controllers, so GameClient.Update runs at most once per frame however many
		/// controllers exist, even when FixedUpdate runs several times in a frame.
		/// </summary>
		private static int lastGameClientUpdateFrame = -1;

		void Awake ()
		{
			gameClient.RegisterController (this);
		}

		void FixedUpdate ()
		{
			if (lastGameClientUpdateFrame == Time.frameCount) {
				return;
			}
			lastGameClientUpdateFrame = Time.frameCount;
			gameClient.Update ();
		}

		void OnDestroy ()
		{
			gameClient.UnregisterController (this);
		}

		void OnApplicationQuit()
		{
			Debug.Log ("Disconnect from SmartFox");
			gameClient.Disconnect ();
		}

		internal abstract void HandleGameClientEvent (GameClientEventArgument argument);
	}
}
