/*
 * Checks the click and target signals of the mouse by feeding a list of mouse states through a
 * chain of frames, one frame per state.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Xunit;

namespace Qualerel.Tests {
	public class MouseModuleTests {
		static FSharpOption<MouseRecord> at10(MouseButton buttons) {
			return FSharpOption<MouseRecord>.Some(new MouseRecord(new Pt(10, 10), buttons));
		}

		/// <summary>
		/// The values of a signal of the mouse, at a new frame for each mouse state.
		/// </summary>
		internal static T[] run<T>(Func<Signal<FSharpOption<MouseRecord>>, Signal<T>> make, params FSharpOption<MouseRecord>[] states) {
			var current = 0;
			var signal = make(new Signal<FSharpOption<MouseRecord>>(FSharpFunc<SignalFrame, FSharpOption<MouseRecord>>.FromConverter(_ => states[current])));
			SignalFrame frame = null;
			// current is set before each frame is evaluated. Since a frame keeps what it computed,
			// earlier frames still answer with their own state.
			return states.Select((_, i) => { current = i; frame = new SignalFrame(frame); return signal.Invoke(frame); }).ToArray();
		}

		[Fact]
		public void ClickFiresOnceWhenTheButtonGoesDown() {
			Assert.Equal(new[] { false, false, true, false, false, true },
				run(mouse => MouseModule.click(MouseButton.Left, mouse),
					null, at10(MouseButton.None), at10(MouseButton.Left), at10(MouseButton.Left), at10(MouseButton.None), at10(MouseButton.Left)));
			// A button already down at the first frame is not a click.
			Assert.Equal(new[] { false }, run(mouse => MouseModule.click(MouseButton.Left, mouse), at10(MouseButton.Left)));
		}

		[Fact]
		public void TargetHoldsTheHitWhileTheLeftButtonIsDown() {
			var hits = 0;
			// Signals are computed at most once a frame, so a count of 5 at the fifth frame shows
			// the counter was still computed at frame four, where the held 3 hides its 4.
			Assert.Equal(new[] { 1, 2, 3, 3, 5 },
				run(mouse => MouseModule.target(new Signal<int>(FSharpFunc<SignalFrame, int>.FromConverter(_ => ++hits)), mouse),
					at10(MouseButton.None), at10(MouseButton.None), at10(MouseButton.Left), at10(MouseButton.Left), at10(MouseButton.None)));
		}
	}
}
