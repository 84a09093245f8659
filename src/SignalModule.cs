using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Qualerel {
	/// <summary>
	/// One step of the program. A frame keeps the value of each signal computed at it, so a signal
	/// is computed once a frame and an earlier frame answers with the values it already holds.
	/// </summary>
	public sealed class SignalFrame {
		public readonly SignalFrame previous;
		internal readonly Dictionary<object, object> values = new Dictionary<object, object>();

		public SignalFrame(SignalFrame previous) {
			this.previous = previous;
		}
	}

	/// <summary>
	/// A value that changes from frame to frame.
	/// </summary>
	public sealed class Signal<T> {
		readonly FSharpFunc<SignalFrame, T> f;

		public Signal(FSharpFunc<SignalFrame, T> f) {
			this.f = f;
		}

		public T Invoke(SignalFrame frame) {
			object value;
			if (!frame.values.TryGetValue(this, out value)) {
				value = f.Invoke(frame);
				frame.values[this] = value;
			}
			return (T)value;
		}
	}

	public sealed class SignalBuilder {
		/// <summary>
		/// The signal that f builds, built anew at each frame it is evaluated at.
		/// </summary>
		public Signal<T> Delay<T>(FSharpFunc<Unit, Signal<T>> f) {
			return SignalModule.create<T>(frame => f.Invoke(null).Invoke(frame));
		}

		/// <summary>
		/// The signal that f makes of s's value, taken at the same frame.
		/// </summary>
		public Signal<U> Bind<T, U>(Signal<T> s, FSharpFunc<T, Signal<U>> f) {
			return SignalModule.create<U>(frame => f.Invoke(s.Invoke(frame)).Invoke(frame));
		}
	}

	public static class SignalModule {
		public static readonly SignalBuilder signal = new SignalBuilder();

		internal static Signal<T> create<T>(Func<SignalFrame, T> f) {
			return new Signal<T>(FSharpFunc<SignalFrame, T>.FromConverter(new Converter<SignalFrame, T>(f)));
		}

		/// <summary>
		/// The value of s at the previous frame, init at the first. s is forced only when read, so
		/// signals may refer to each other's previous value.
		/// </summary>
		public static Signal<T> delay<T>(T init, Lazy<Signal<T>> s) {
			return create<T>(frame => frame.previous == null ? init : s.Value.Invoke(frame.previous));
		}

		public static Signal<U> map<T, U>(FSharpFunc<T, U> f, Signal<T> s) {
			return create<U>(frame => f.Invoke(s.Invoke(frame)));
		}

		/// <summary>
		/// (current, previous), with init as the first previous.
		/// </summary>
		public static Signal<Tuple<T, T>> pairwise<T>(T init, Signal<T> s) {
			return create<Tuple<T, T>>(frame => Tuple.Create(s.Invoke(frame), frame.previous == null ? init : s.Invoke(frame.previous)));
		}

		/// <summary>
		/// True only at a frame where s is true and was not true at the frame before.
		/// </summary>
		public static Signal<bool> edge(Signal<bool> s) {
			return create<bool>(frame => s.Invoke(frame) && !(frame.previous != null && s.Invoke(frame.previous)));
		}

		/// <summary>
		/// None while cond is false; while cond stays true, Some of the value s had at the frame where
		/// cond became true.
		/// </summary>
		public static Signal<FSharpOption<T>> capture<T>(Signal<bool> cond, Signal<T> s) {
			Signal<FSharpOption<T>> captured = null;
			captured = create<FSharpOption<T>>(frame =>
				!cond.Invoke(frame) ? null
				: frame.previous != null && cond.Invoke(frame.previous) ? captured.Invoke(frame.previous)
				: FSharpOption<T>.Some(s.Invoke(frame)));
			return captured;
		}
	}
}
