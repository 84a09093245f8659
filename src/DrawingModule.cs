using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Qualerel {
	/// <summary>
	/// A picture that knows its size, measured from its own origin.
	/// </summary>
	public sealed class Drawing {
		public readonly Sz size;
		internal readonly Action<Graphics> paint;

		internal Drawing(Sz size, Action<Graphics> paint) {
			this.size = size;
			this.paint = paint;
		}
	}

	public static class DrawingModule {
		/// <summary>
		/// A drawing of the given size whose painting calls f with the Graphics at its origin.
		/// </summary>
		public static Drawing draw<T>(Sz size, FSharpFunc<Graphics, T> f) {
			return new Drawing(size, gr => f.Invoke(gr));
		}

		/// <summary>
		/// d moved by p.
		/// </summary>
		public static Drawing location(Drawing d, Pt p) {
			return new Drawing(new Sz(p.x + d.size.width, p.y + d.size.height), gr => {
				var state = gr.Save();
				gr.TranslateTransform(p.x, p.y);
				d.paint(gr);
				gr.Restore(state);
			});
		}

		/// <summary>
		/// The drawings painted in order, each over the ones before.
		/// </summary>
		public static Drawing combine(IEnumerable<Drawing> drawings) {
			var all = drawings.ToList();
			var size = new Sz(all.Select(d => d.size.width).DefaultIfEmpty().Max(), all.Select(d => d.size.height).DefaultIfEmpty().Max());
			return new Drawing(size, gr => all.ForEach(d => d.paint(gr)));
		}

		/// <summary>
		/// d over a rectangle of the color c that fills d's size.
		/// </summary>
		public static Drawing background(Drawing d, Color c) {
			return new Drawing(d.size, gr => {
				using (var brush = new SolidBrush(c))
					gr.FillRectangle(brush, 0, 0, d.size.width, d.size.height);
				d.paint(gr);
			});
		}

		/// <summary>
		/// Paints d with its origin at p.
		/// </summary>
		public static void render(Drawing d, Pt p, Graphics gr) {
			location(d, p).paint(gr);
		}
	}
}
