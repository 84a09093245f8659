/*
 * Shows a fixed tree of fruit names in a window whose rows fold under the mouse. Each window state
 * is stored and becomes a new signal frame chained to the last, and the tree view evaluated at
 * that frame gives the drawing for the window's size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Qualerel.Example {
	/// <summary>
	/// A tree view of text rows in a window: a left click on a row hides its children, a second
	/// click shows them again.
	/// </summary>
	static class Program {
		static FSharpFunc<T, U> fun<T, U>(Func<T, U> f) {
			return FSharpFunc<T, U>.FromConverter(new Converter<T, U>(f));
		}

		/// <summary>
		/// Keys must be unique in a tree, so these labels double as keys. The value draws the label
		/// 2 pixels in from the corner of whatever size it is given.
		/// </summary>
		static Tree<string, FSharpFunc<Sz, Drawing>> row(string label, params Tree<string, FSharpFunc<Sz, Drawing>>[] children) {
			return new Tree<string, FSharpFunc<Sz, Drawing>>(label, fun<Sz, Drawing>(sz =>
				DrawingModule.draw(sz, fun<Graphics, Unit>(gr => {
					gr.DrawString(label, SystemFonts.DefaultFont, Brushes.Black, 2, 2);
					return null;
				}))), ListModule.OfArray(children));
		}

		[STAThread]
		static void Main() {
			var tree = row("Fruit", row("Apples", row("Cox"), row("Gala")), row("Pears", row("Conference"), row("Comice")));
			WindowState latest = null;
			SignalFrame frame = null;
			var mouse = new Signal<FSharpOption<MouseRecord>>(fun<SignalFrame, FSharpOption<MouseRecord>>(_ => latest.mouse));
			var view = TreeViewModule.create(tree, mouse);

			FormModule.run<IEvent<FSharpHandler<Drawing>, Drawing>, FSharpHandler<Drawing>>(fun<IEvent<FSharpHandler<WindowState>, WindowState>, IEvent<FSharpHandler<Drawing>, Drawing>>(states =>
				EventModule.Map(fun<WindowState, Drawing>(state => {
					latest = state;
					// Chaining frames lets the view compare the mouse with the state before.
					frame = new SignalFrame(frame);
					return view.Invoke(frame).Invoke(state.size);
				}), states)));
			Application.Run(Application.OpenForms[0]);
		}
	}
}
