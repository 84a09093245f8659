/*
 * Builds a clickable tree view as a signal of drawings, where clicking a row hides or reveals its
 * children. create ties two signals into a cycle through Lazy holders: the visible tree removes
 * children under the hidden keys, and the hidden keys are toggled by clicks on rows of the visible
 * tree. render lays out the visible rows as 20-unit-high lines, indented by depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using ListLib = Microsoft.FSharp.Collections.ListModule;
using SeqLib = Microsoft.FSharp.Collections.SeqModule;
using OptionLib = Microsoft.FSharp.Core.OptionModule;


namespace Qualerel {
	public static class TreeViewModule {

	  static FSharpFunc<T, U> fun<T, U>(Func<T, U> f) {
		  return FSharpFunc<T, U>.FromConverter(new Converter<T, U>(f));
	  }

	  /// <summary>
	  /// Wraps a fixed value as a signal that ignores its frame.
	  /// </summary>
	  static Signal<T> constant<T>(T value) {
		  return new Signal<T>(fun<SignalFrame, T>(_ => value));
	  }

	  /// <summary>
	  /// Row number comes from the Select index and depth from the full tree. For example, with
	  /// depth 2, row 3 and width 300, the element gets size (260, 20) and is placed at (40, 60).
	  /// </summary>
	  static FSharpFunc<Sz,Drawing> render<T>(Tree<T, FSharpFunc<Sz, Drawing>> tree, IEnumerable<T> lines) {
		  return fun<Sz, Drawing>(sz => DrawingModule.combine( lines.Select( (key,line) => {
		  	var depth = TreeModule.depth<T, FSharpFunc<Sz, Drawing>>(key, tree);
		  	var rowSize = new Sz(sz.width-depth*20, 20);
		  	var elem = TreeModule.value<T, FSharpFunc<Sz, Drawing>>(key).Invoke(tree);
		  	return DrawingModule.location(elem.Invoke(rowSize), new Pt(depth*20, line*20)); })));
		}

	  /// <summary>
	  /// Returns the hidden keys unchanged when there was no click. Otherwise mouse.Value is read,
	  /// so it must hold a value. For example, y = 45 gives row 2, the third key in depth-first
	  /// order. That key is removed from the list if present and prepended if not; a click below
	  /// the last row changes nothing.
	  /// </summary>
	  static FSharpList<T> toggle<T>(bool clicked, FSharpOption<MouseRecord> mouse, Tree<T, FSharpFunc<Sz, Drawing>> shownTree, FSharpList<T> hiddenKeys) {
		  if (!clicked) return hiddenKeys;
		  var line = mouse.Value.location.y / 20;
		  var hit = Seq.at<T>(line).Invoke(TreeModule.depthFirst<T, FSharpFunc<Sz, Drawing>>(shownTree));
		  if (OptionLib.IsNone(hit)) return hiddenKeys;
		  var key = hit.Value;
		  var index = ListLib.TryFindIndex<T>(fun<T, bool>(y => LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(key, y)), hiddenKeys);
		  return OptionLib.IsNone(index)
			  ? FSharpList<T>.Cons(key, hiddenKeys)
			  : List.removeAt<T>(index.Value, hiddenKeys);
	  }

	  public static Signal<FSharpFunc<Sz, Drawing>> create<T>(Tree<T, FSharpFunc<Sz, Drawing>> tree, Signal<FSharpOption<MouseRecord>> mouse) {
		var leftClick = MouseModule.click(MouseButton.Left, mouse);

		// Both are declared before assignment because each signal's lambda reads the other.
		Lazy<Signal<FSharpList<T>>> hidden = null; // need declaration before use:
		Signal<Tree<T, FSharpFunc<Sz, Drawing>>> visibleTree = null;

		// The hidden keys go through SignalModule.delay with an empty list, so the tree starts
		// fully shown. Each key is then applied to the tree in turn, removing that key's children.
		var visibleTreeLazy = new Lazy<Signal<Tree<T, FSharpFunc<Sz, Drawing>>>>(() =>
			SignalModule.signal.Delay(fun<Unit, Signal<Tree<T, FSharpFunc<Sz, Drawing>>>>(_ =>
				SignalModule.signal.Bind(
					SignalModule.delay(FSharpList<T>.Empty, new Lazy<Signal<FSharpList<T>>>(() => hidden.Value)),
					fun<FSharpList<T>, Signal<Tree<T, FSharpFunc<Sz, Drawing>>>>(hiddenKeys =>
						constant(hiddenKeys.Aggregate(tree,
							(shown, key) => TreeModule.removeChildren<T, FSharpFunc<Sz, Drawing>>(key).Invoke(shown))))))));

		// Reads the visible tree, its own delayed value and the mouse and click signals, then
		// applies toggle to them.
		hidden = new Lazy<Signal<FSharpList<T>>>(() =>
			SignalModule.signal.Delay(fun<Unit, Signal<FSharpList<T>>>(_ =>
				SignalModule.signal.Bind(visibleTree, fun<Tree<T, FSharpFunc<Sz, Drawing>>, Signal<FSharpList<T>>>(shownTree =>
					SignalModule.signal.Bind(
						SignalModule.delay(FSharpList<T>.Empty, new Lazy<Signal<FSharpList<T>>>(() => hidden.Value)),
						fun<FSharpList<T>, Signal<FSharpList<T>>>(hiddenKeys =>
							SignalModule.signal.Bind(mouse, fun<FSharpOption<MouseRecord>, Signal<FSharpList<T>>>(mouseState =>
								SignalModule.signal.Bind(leftClick, fun<bool, Signal<FSharpList<T>>>(clicked =>
									constant(toggle(clicked, mouseState, shownTree, hiddenKeys)))))))))))));

		// This is assigned before hidden is forced, so hidden's lambda does not see a null
		// visibleTree.
		visibleTree = visibleTreeLazy.Value;
		var hiddenSignal = hidden.Value;

		// hidden is evaluated at every frame, so each mouse state is read at its own frame.
		return SignalModule.signal.Delay(fun<Unit, Signal<FSharpFunc<Sz, Drawing>>>(_ =>
			SignalModule.signal.Bind(hiddenSignal, fun<FSharpList<T>, Signal<FSharpFunc<Sz, Drawing>>>(hiddenKeys =>
			SignalModule.signal.Bind(visibleTree, fun<Tree<T, FSharpFunc<Sz, Drawing>>, Signal<FSharpFunc<Sz, Drawing>>>(shownTree =>
				constant(render(tree, TreeModule.depthFirst<T, FSharpFunc<Sz, Drawing>>(shownTree)))))))));
	}
  }
}
