/*
 * Checks that clicks on tree view rows fold and unfold their children, by rendering the view at
 * each frame and recording where each row was painted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Xunit;

namespace Qualerel.Tests {
	public class TreeViewModuleTests {
		[Fact]
		public void ALeftClickOnARowHidesItsChildrenAndASecondShowsThem() {
			var painted = new List<string>();
			Func<string, FSharpList<Tree<string, FSharpFunc<Sz, Drawing>>>, Tree<string, FSharpFunc<Sz, Drawing>>> node = (key, children) =>
				new Tree<string, FSharpFunc<Sz, Drawing>>(key, FSharpFunc<Sz, Drawing>.FromConverter(sz =>
					DrawingModule.draw(sz, FSharpFunc<Graphics, int>.FromConverter(gr => {
						// Records the key, the translation the row is painted at and its width,
						// e.g. "a 20,20 280".
						painted.Add(key + " " + gr.Transform.OffsetX + "," + gr.Transform.OffsetY + " " + sz.width);
						return 0;
					}))), children);
			Func<string, Tree<string, FSharpFunc<Sz, Drawing>>> leaf = key => node(key, FSharpList<Tree<string, FSharpFunc<Sz, Drawing>>>.Empty);
			var tree = node("root", ListModule.OfArray(new[] {
				node("a", ListModule.OfArray(new[] { leaf("a1"), leaf("a2") })),
				node("b", ListModule.OfArray(new[] { leaf("b1") })) }));
			Func<int, MouseButton, FSharpOption<MouseRecord>> mouseAt = (y, buttons) => FSharpOption<MouseRecord>.Some(new MouseRecord(new Pt(10, y), buttons));

			// y=25 falls in row a. The frames press, release, press again and release, then press
			// at y=150, below every row.
			var views = MouseModuleTests.run(mouse => TreeViewModule.create(tree, mouse),
				mouseAt(25, MouseButton.None), mouseAt(25, MouseButton.Left), mouseAt(25, MouseButton.None),
				mouseAt(25, MouseButton.Left), mouseAt(25, MouseButton.None),
				mouseAt(150, MouseButton.Left), mouseAt(150, MouseButton.None));
			var rows = views.Select(view => {
				painted.Clear();
				using (var bitmap = new Bitmap(300, 200))
				using (var gr = Graphics.FromImage(bitmap))
					DrawingModule.render(view.Invoke(new Sz(300, 200)), PtModule.empty, gr);
				return string.Join("; ", painted);
			}).ToArray();

			var all = "root 0,0 300; a 20,20 280; a1 40,40 260; a2 40,60 260; b 20,80 280; b1 40,100 260";
			var collapsed = "root 0,0 300; a 20,20 280; b 20,40 280; b1 40,60 260";
			// Rows stand 20 pixels apart and are indented 20 per depth, with the width shrinking
			// to match. Each fold shows one frame after the press, and the press below the rows
			// changes nothing.
			Assert.Equal(new[] { all, all, collapsed, collapsed, all, all, all }, rows);
		}
	}
}
