/*
 * Checks the placement, paint order and background fill of drawings by painting them onto a bitmap
 * and sampling pixels.
 */
using System;
using System.Drawing;
using Microsoft.FSharp.Core;
using Xunit;

namespace Qualerel.Tests {
	public class DrawingModuleTests {
		static Color[] paint(Drawing d, params Point[] pixels) {
			using (var bitmap = new Bitmap(400, 300)) {
				using (var gr = Graphics.FromImage(bitmap))
					DrawingModule.render(d, PtModule.empty, gr);
				// Rebuilding each color from its ARGB value lets known colors such as Wheat
				// compare equal to the pixels read back.
				return Array.ConvertAll(pixels, p => Color.FromArgb(bitmap.GetPixel(p.X, p.Y).ToArgb()));
			}
		}

		[Fact]
		public void DrawingsArePaintedAtTheirLocationInOrderOverTheirBackground() {
			var fillBlack = FSharpFunc<Graphics, Unit>.FromConverter(gr => { gr.FillRectangle(Brushes.Black, 0, 0, 20, 20); return null; });
			var black = DrawingModule.location(DrawingModule.draw(new Sz(20, 20), fillBlack), new Pt(40, 60));
			var nothing = Color.FromArgb(0, 0, 0, 0);
			var wheat = Color.FromArgb(Color.Wheat.ToArgb());
			// The square moved to (40,60) covers 40–59 by 60–79, so only (45,65) is black; the new
			// bitmap stays transparent elsewhere.
			Assert.Equal(new[] { Color.FromArgb(255, 0, 0, 0), nothing, nothing }, paint(black, new Point(45, 65), new Point(5, 5), new Point(65, 85)));

			var onWheat = DrawingModule.background(DrawingModule.draw(new Sz(400, 300), fillBlack), Color.Wheat);
			Assert.Equal(new[] { Color.FromArgb(255, 0, 0, 0), Color.FromArgb(255, 0, 0, 0), wheat, wheat },
				paint(DrawingModule.combine(new[] { onWheat, black }), new Point(5, 5), new Point(45, 65), new Point(65, 85), new Point(399, 299)));
		}
	}
}
