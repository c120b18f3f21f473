/*
 * Turns each frame's touch collection into recognized gestures. Each finger is handled by its own
 * pooled drag/tap recognizer, and one shared pinch recognizer looks at all touches together.
 * Process returns tap and drag results first and the pinch result after them, and it adds only
 * recognized gestures.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud.Gestures.Recognize
{
	public class TouchGestureRecognizer
	{
		private readonly List<DragTapGestureRecognizer> oneFingerPool;
		private readonly PinchGestureRecognizer pinchRecognizer;
		private readonly ScreenDensity screenDensity;

		public TouchGestureRecognizer(ScreenDensity screenDensity)
		{
			this.screenDensity = screenDensity;
			oneFingerPool = new List<DragTapGestureRecognizer>();
			pinchRecognizer = new PinchGestureRecognizer();
		}

		public IList<RecognizeGestureResult> Process(GameTime gameTime, TouchCollection touches)
		{
			var result = new List<RecognizeGestureResult>();
			// The list is built once, so the later loop and the pinch recognizer reuse the same
			// inputs.
			var inputs = touches.Select(CreateGestureInput).ToList();
			ProcessTapAndDragGestures(result, gameTime, inputs);
			ProcessPinchGesture(result, gameTime, inputs);
			return result;
		}

		private void ProcessPinchGesture(List<RecognizeGestureResult> result, GameTime gameTime, IList<GestureInput> inputs)
		{
			var pinch = pinchRecognizer.Process(gameTime, inputs);
			if (pinch.IsRecognized)
				result.Add(pinch);
		}

		private void ProcessTapAndDragGestures(List<RecognizeGestureResult> result, GameTime gameTime, IEnumerable<GestureInput> inputs)
		{
			foreach (var input in inputs)
			{
				var recognizer = GetRecognizerForGesture(input.Id);
				var gesture = recognizer.Process(gameTime, input);
				if (gesture.IsRecognized)
					result.Add(gesture);
			}
		}


		private GestureInput CreateGestureInput(TouchLocation touch)
		{
			return new GestureInput(touch.Id, touch.Position, touch.State);
		}

		/// <summary>
		/// A touch goes to the recognizer already attached to its id, so one finger's gesture stays
		/// with one recognizer across frames.
		/// </summary>
		private DragTapGestureRecognizer GetRecognizerForGesture(int gestureId)
		{
			var attachedRecognizer = oneFingerPool.FirstOrDefault(x => x.IsAttachToGesture(gestureId));
			if (attachedRecognizer != null)
				return attachedRecognizer;

			return GetOrCreateReadyRecognizer();
		}

		/// <summary>
		/// A free recognizer is reused when one exists. Otherwise a new one is added, so the pool
		/// only grows and ends up as large as the most fingers that were down at once.
		/// </summary>
		private DragTapGestureRecognizer GetOrCreateReadyRecognizer()
		{
			var readyRecognizer = oneFingerPool.FirstOrDefault(x => x.IsReady);
			if (readyRecognizer != null)
				return readyRecognizer;

			var newRecognizer = new DragTapGestureRecognizer(screenDensity);
			oneFingerPool.Add(newRecognizer);
			return newRecognizer;
		}
	}
}
