/*
 * Drives a running window through simulated input and checks the states the program receives and
 * what reaches the screen. Each test gets a fresh program and window from the constructor. Events
 * are fired by calling the window's protected handlers through reflection, and the recorded states
 * are read after each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

namespace Qualerel.Tests {
	public class FormModuleTests : IDisposable {
		readonly List<WindowState> states = new List<WindowState>();
		readonly List<Bitmap> screens = new List<Bitmap>();
		readonly Form form;

		/// <summary>
		/// Runs a program that keeps each state it is handed, and draws a black square in the corner.
		/// The window is read back from the screen after each drawing is painted.
		/// </summary>
		public FormModuleTests() {
			FormModule.run<IEvent<FSharpHandler<Drawing>, Drawing>, FSharpHandler<Drawing>>(FSharpFunc<IEvent<FSharpHandler<WindowState>, WindowState>, IEvent<FSharpHandler<Drawing>, Drawing>>.FromConverter(events =>
				EventModule.Map(FSharpFunc<WindowState, Drawing>.FromConverter(state => {
					states.Add(state);
					return DrawingModule.draw(state.size, FSharpFunc<Graphics, Unit>.FromConverter(gr => { gr.FillRectangle(Brushes.Black, 0, 0, 20, 20); return null; }));
				}), events)));
			// Takes the most recently opened form as the window that the run call showed.
			form = Application.OpenForms[Application.OpenForms.Count - 1];
		}

		public void Dispose() {
			form.Dispose();
		}

		void raise(string name, EventArgs e) {
			// Calling Control's protected On-methods fires the events without real input.
			typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { e });
		}

		static MouseEventArgs at(MouseButtons buttons, int x, int y) {
			return new MouseEventArgs(buttons, 1, x, y, 0);
		}

		[Fact]
		public void TheProgramIsHandedTheWindowsStateAndItsDrawingIsPainted() {
			form.ClientSize = new Size(300, 200);
			// Lets pending window messages be handled before any state is checked.
			Application.DoEvents();
			raise("MouseMove", at(MouseButtons.None, 30, 40));
			raise("MouseDown", at(MouseButtons.Left, 30, 40));
			var last = states[states.Count - 1];
			Assert.Equal(new[] { 300, 200, 300, 200 }, new[] { states[0].size.width, states[0].size.height, last.size.width, last.size.height });
			Assert.Null(states[0].mouse);
			Assert.Equal(new[] { 30, 40 }, new[] { last.mouse.Value.location.x, last.mouse.Value.location.y });
			Assert.Equal(MouseButton.Left, last.mouse.Value.buttons);
			using (var screen = new Bitmap(300, 200)) {
				using (var gr = Graphics.FromImage(screen))
					gr.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, screen.Size);
				Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(5, 5).ToArgb());
				Assert.Equal(Color.Wheat.ToArgb(), screen.GetPixel(250, 150).ToArgb());
			}
		}

		[Fact]
		public void ButtonsAreHeldTogetherUntilReleasedAndLeavingClearsTheMouse() {
			raise("MouseMove", at(MouseButtons.None, 5, 6));
			raise("MouseDown", at(MouseButtons.Left | MouseButtons.Right, 5, 6));
			Assert.Equal(MouseButton.Left | MouseButton.Right, states[states.Count - 1].mouse.Value.buttons);
			raise("MouseUp", at(MouseButtons.Left, 5, 6));
			// The move event's Left is ignored: after Left was released only Right is still held,
			// so the buttons follow down and up events rather than the move.
			raise("MouseMove", at(MouseButtons.Left, 7, 8));
			var held = states[states.Count - 1].mouse.Value;
			Assert.Equal(new[] { 7, 8 }, new[] { held.location.x, held.location.y });
			Assert.Equal(MouseButton.Right, held.buttons);
			raise("MouseLeave", EventArgs.Empty);
			Assert.Null(states[states.Count - 1].mouse);
			// After leaving, a press starts from no held buttons, so Right is not carried over.
			raise("MouseDown", at(MouseButtons.Left, 9, 9));
			Assert.Equal(MouseButton.Left, states[states.Count - 1].mouse.Value.buttons);
		}
	}
}
