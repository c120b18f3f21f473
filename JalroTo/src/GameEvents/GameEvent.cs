/*
 * Pairs an event type with its data. Either constructor works, because both properties stay
 * publicly settable.
 */
using System;
using Microsoft.Xna.Framework;

namespace JalroTo.GameEvents {
	public class GameEvent {
		public GameEvent() { }
		public GameEvent(GameEventType type, GameEventData data) {
			this.Type = type;
			this.Data = data;
		}
		
		public GameEventType Type { get; set; }
		public GameEventData Data { get; set; }
	}
}
