/*
 * Wraps the MonoGame mouse so that input can be switched off: while Active is false, both getters
 * return a default MouseState.
 */
using Microsoft.Xna.Framework.Input;

namespace JalroTo.MG.Input
{
	public static class Mouse
	{
		private static MouseState inactiveValue = new MouseState();
		private static MouseState lastState = new MouseState();

		public static MouseState GetState()
		{
			if (Active)
				return Microsoft.Xna.Framework.Input.Mouse.GetState();
			
			return inactiveValue;
		}
		
		public static MouseState GetLastState()
		{
			if (Active)
				return lastState;
			
			return inactiveValue;
		}
		
		public static bool Active {get;set;}

		/// <summary>
		/// Stores the current state for GetLastState; while inactive, this stores the default
		/// state.
		/// </summary>
		public static void UpdateLastState()
		{
			lastState = GetState();
		}
	}
}
