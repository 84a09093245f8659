using System;
using Microsoft.FSharp.Core;

namespace Qualerel {
	[Flags]
	public enum MouseButton {
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4
	}

	public sealed class Pt {
		public readonly int x;
		public readonly int y;

		public Pt(int x, int y) {
			this.x = x;
			this.y = y;
		}
	}

	public static class PtModule {
		public static readonly Pt empty = new Pt(0, 0);
	}

	public sealed class Sz {
		public readonly int width;
		public readonly int height;

		public Sz(int width, int height) {
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>
	/// The pointer's location and the buttons held.
	/// </summary>
	public sealed class MouseRecord {
		public readonly Pt location;
		public readonly MouseButton buttons;

		public MouseRecord(Pt location, MouseButton buttons) {
			this.location = location;
			this.buttons = buttons;
		}
	}

	/// <summary>
	/// The mouse over the window, None when it is outside, and the client size.
	/// </summary>
	public sealed class WindowState {
		public readonly FSharpOption<MouseRecord> mouse;
		public readonly Sz size;

		public WindowState(FSharpOption<MouseRecord> mouse, Sz size) {
			this.mouse = mouse;
			this.size = size;
		}
	}
}
