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
	/// The pointer's location (bsk) and the buttons held (bsl).
	/// </summary>
	public sealed class MouseRecord {
		public readonly Pt bsk;
		public readonly MouseButton bsl;

		public MouseRecord(Pt bsk, MouseButton bsl) {
			this.bsk = bsk;
			this.bsl = bsl;
		}
	}

	/// <summary>
	/// The mouse over the window (bsv), None when it is outside, and the client size (bsw).
	/// </summary>
	public sealed class WindowState {
		public readonly FSharpOption<MouseRecord> bsv;
		public readonly Sz bsw;

		public WindowState(FSharpOption<MouseRecord> bsv, Sz bsw) {
			this.bsv = bsv;
			this.bsw = bsw;
		}
	}
}
