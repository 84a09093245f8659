/*
 * Turns a WinForms window into a stream of window states and draws whatever the caller's program
 * produces from that stream. Mouse move, down, up and leave events each become an update function
 * on an optional mouse record. One scan folds these functions into the current mouse, which is
 * None after the pointer leaves. Mouse results and client-size changes then become WindowState
 * updates, and a second scan folds them into successive states starting from the size at startup.
 * `run` hands that state event to the program, which returns an event of drawings. Each drawing is
 * painted onto the form on a wheat background.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Control;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;

namespace Qualerel
{
    public static class FormModule
    {
        /// <summary>
        /// Builds the form and its event pipeline, then subscribes the renderer to the program's
        /// output. The program is called exactly once, with the window-state event. Nothing is
        /// drawn until the returned event fires a drawing.
        /// </summary>
        public static void run<TProgram, TDelegate>(FSharpFunc<IEvent<FSharpHandler<WindowState>, WindowState>, TProgram> program) 
            where TProgram : IEvent<TDelegate, Drawing>
            where TDelegate : System.Delegate
        {
            // Starts at a 400 by 300 client area. Later resizes reach the program through the
            // `sizes` stream rather than through this value.
            var form = new Form()
            {
                ClientSize = new System.Drawing.Size(400, 300)
            };
            // The form is shown before any handler is attached. Events raised during showing are
            // not seen by the streams built below.
            form.Show();
            // Base record used whenever an update arrives while the mouse state is None. The first
            // move after startup or after a leave starts from this record, with no buttons
            // pressed.
            MouseRecord empty = new MouseRecord(PtModule.empty, MouseButton.None);

            // mouse moves update the location
            var moves = EventModule.Map(new MouseMoveUpdate(empty),
                RuntimeHelpers.CreateEvent<MouseEventHandler, MouseEventArgs>(new AddMouseMove(form), new RemoveMouseMove(form), new MouseMoveHandlerFactory()));
            // mouse downs add the pressed buttons
            var downs = EventModule.Merge(EventModule.Map(new MouseDownUpdate(empty),
                RuntimeHelpers.CreateEvent<MouseEventHandler, MouseEventArgs>(new AddMouseDown(form), new RemoveMouseDown(form), new MouseDownHandlerFactory())), moves);
            // mouse ups remove the released buttons
            var ups = EventModule.Merge(EventModule.Map(new MouseUpUpdate(empty),
                RuntimeHelpers.CreateEvent<MouseEventHandler, MouseEventArgs>(new AddMouseUp(form), new RemoveMouseUp(form), new MouseUpHandlerFactory())), downs);
            // leaving the form clears the mouse
            var mouse = EventModule.Scan(new ApplyMouseUpdate(), (FSharpOption<MouseRecord>)null, EventModule.Merge(EventModule.Map(new MouseLeaveUpdate(),
                RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new AddMouseLeave(form), new RemoveMouseLeave(form), new MouseLeaveHandlerFactory())), ups));

            // Each ClientSizeChanged event is turned into the form's current client size. The size
            // is read from the form itself, because the event arguments carry no size.
            var sizes = EventModule.Map(new ReadClientSize(form),
                RuntimeHelpers.CreateEvent<EventHandler, EventArgs>(new AddClientSizeChanged(form), new RemoveClientSizeChanged(form), new ClientSizeHandlerFactory()));
            // Every drawing the program raises is painted through this closure, which holds the
            // form.
            FSharpFunc<Drawing, Unit> render = new RenderToForm(form);
            System.Drawing.Size clientSize = form.ClientSize;
            // The mouse starts as None (null is F#'s None) because no pointer event has arrived
            // yet. The size starts from the client area as it is after `Show`.
            WindowState initial = new WindowState(null, new Sz(clientSize.Width, clientSize.Height));
            // SetMouse is partly applied with each mouse value. The result is a
            // WindowState-to-WindowState function that swaps in that mouse.
            var mouseUpdates = EventModule.Map(new SetMouse(), mouse);
            // Size and mouse updates are merged into one stream of functions, and Scan applies
            // each function to the previous state. Example: after a resize to 500x400 and then a
            // move to (10,20), the state carries size 500x400 and mouse Some((10,20), None). Scan
            // raises the new state on each input; the initial state itself is not raised.
            TProgram drawings = program.Invoke(EventModule.Scan(new ApplyWindowUpdate(), initial, EventModule.Merge(EventModule.Map(new SetSize(), sizes), mouseUpdates)));
            // Subscribes `render` to the program's drawings. No unsubscribe handle is kept, so
            // rendering continues as long as the drawings event fires.
            CommonExtensions.AddToObservable<Drawing>(drawings, render);
        }

        /// <summary>
        /// Converts a WinForms button set into the program's MouseButton flags. It folds over the
        /// three pairs Left, Right and Middle, starting from MouseButton.None. Example: Left|Right
        /// gives MouseButton.Left|MouseButton.Right. A button outside the three pairs, such as
        /// XButton1, adds nothing and yields None.
        /// </summary>
        internal static MouseButton toMouseButton(MouseButtons btn)
        {
            return ListModule.Fold<Tuple<MouseButtons, MouseButton>, MouseButton>(new FormModule.ButtonFolder(btn), MouseButton.None, FSharpList<Tuple<MouseButtons, MouseButton>>.Cons(new Tuple<MouseButtons, MouseButton>(MouseButtons.Left, MouseButton.Left), FSharpList<Tuple<MouseButtons, MouseButton>>.Cons(new Tuple<MouseButtons, MouseButton>(MouseButtons.Right, MouseButton.Right), FSharpList<Tuple<MouseButtons, MouseButton>>.Cons(new Tuple<MouseButtons, MouseButton>(MouseButtons.Middle, MouseButton.Middle), FSharpList<Tuple<MouseButtons, MouseButton>>.Empty))));
        }

        /// <summary>
        /// Fold step for `toMouseButton`. It holds the WinForms button set being converted and ORs
        /// in each program button whose WinForms flag is fully present.
        /// </summary>
        internal class ButtonFolder : OptimizedClosures.FSharpFunc<MouseButton, Tuple<MouseButtons, MouseButton>, MouseButton>
        {
            public MouseButtons btn;

            internal ButtonFolder(MouseButtons btn)
            {
                this.btn = btn;
            }

            public override MouseButton Invoke(MouseButton buttons, Tuple<MouseButtons, MouseButton> tupledArg)
            {
                MouseButtons flag = tupledArg.Item1;
                MouseButton button = tupledArg.Item2;
                // Requires every bit of the flag to be set, not just some of them. Each listed
                // flag is a single button, so for these pairs the check is a plain membership
                // test.
                if ((this.btn & flag) == flag)
                {
                    return buttons | button;
                }
                return buttons;
            }
        }

        /// <summary>
        /// Lifts a function on a mouse record to one on an optional record. The result is always
        /// Some. A None input is replaced by the stored empty record before `f` runs.
        /// </summary>
        [Serializable]
        internal class MouseOrEmpty<TResult> : FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<TResult>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MouseRecord empty;

            public FSharpFunc<MouseRecord, TResult> f;

            internal MouseOrEmpty(MouseRecord empty, FSharpFunc<MouseRecord, TResult> f)
            {
                this.empty = empty;
                this.f = f;
            }

            public override FSharpOption<TResult> Invoke(FSharpOption<MouseRecord> mouse)
            {
                // A None mouse is null in F# option representation. This is the path taken after a
                // leave and before the first mouse event.
                if (mouse == null)
                {
                    return FSharpOption<TResult>.Some(f.Invoke(empty));
                }
                return FSharpOption<TResult>.Some(f.Invoke(mouse.Value));
            }
        }

        /// <summary>
        /// Replaces only the location and keeps the pressed buttons. Moving with Left held
        /// therefore still reports Left.
        /// </summary>
        [Serializable]
        internal class SetLocation : FSharpFunc<MouseRecord, MouseRecord>
        {
            public Pt pt;

            internal SetLocation(Pt pt)
            {
                this.pt = pt;
            }

            public override MouseRecord Invoke(MouseRecord m)
            {
                return new MouseRecord(this.pt, m.buttons);
            }
        }

        /// <summary>
        /// Replaces only the buttons and keeps the location. A press or release does not move
        /// the pointer.
        /// </summary>
        [Serializable]
        internal class MapButtons : FSharpFunc<MouseRecord, MouseRecord>
        {
            public FSharpFunc<MouseButton, MouseButton> f;

            internal MapButtons(FSharpFunc<MouseButton, MouseButton> f)
            {
                this.f = f;
            }

            public override MouseRecord Invoke(MouseRecord m)
            {
                return new MouseRecord(m.location, this.f.Invoke(m.buttons));
            }
        }

        /// <summary>
        /// Used by every mouse update except leave, so those updates always produce Some and only
        /// leave can clear the mouse.
        /// </summary>
        internal static FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<TResult>> withMouse<TResult>(MouseRecord empty, FSharpFunc<MouseRecord, TResult> f)
        {
            return new FormModule.MouseOrEmpty<TResult>(empty, f);
        }

        /// <summary>
        /// ORs the stored button flags into the current set. Pressing a button that is already held
        /// leaves the set unchanged.
        /// </summary>
        [Serializable]
        internal class AddButtons : FSharpFunc<MouseButton, MouseButton>
        {
            public MouseButton btn;

            internal AddButtons(MouseButton btn)
            {
                this.btn = btn;
            }

            public override MouseButton Invoke(MouseButton buttons)
            {
                return this.btn | buttons;
            }
        }

        internal static FSharpFunc<MouseRecord, MouseRecord> setLocation(Pt pt)
        {
            return new FormModule.SetLocation(pt);
        }

        internal static FSharpFunc<MouseRecord, MouseRecord> mapButtons(FSharpFunc<MouseButton, MouseButton> f)
        {
            return new FormModule.MapButtons(f);
        }

        /// <summary>
        /// Builds the update for a button press: the pressed flags are added and the location is
        /// kept. When the state is None, the empty record is used, so the result has the origin
        /// location plus the pressed button.
        /// </summary>
        internal static FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> pressButtons(MouseRecord empty, MouseButton btn)
        {
            return withMouse<MouseRecord>(empty, mapButtons(new FormModule.AddButtons(btn)));
        }

        [Serializable]
        internal class MaskButtons : FSharpFunc<MouseButton, MouseButton>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MouseButton mask;

            internal MaskButtons(MouseButton mask)
            {
                this.mask = mask;
            }

            public override MouseButton Invoke(MouseButton buttons)
            {
                return this.mask & buttons;
            }
        }

        /// <summary>
        /// Clears the released flags by ANDing with their complement. Example: held Left|Right,
        /// released Left gives mask ~Left, and Left|Right &amp; ~Left leaves Right. Other held
        /// buttons survive the release.
        /// </summary>
        internal static FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> releaseButtons(MouseRecord empty, MouseButton btn)
        {
            MouseButton mask = ~btn;
            return withMouse<MouseRecord>(empty, mapButtons(new FormModule.MaskButtons(mask)));
        }

        /// <summary>
        /// Returns None for any input. Mouse leave uses it to discard whatever mouse state came
        /// before.
        /// </summary>
        [Serializable]
        internal class ConstNone<TInput, TResult> : FSharpFunc<TInput, FSharpOption<TResult>>
        {
            internal ConstNone()
            {
            }

            public override FSharpOption<TResult> Invoke(TInput m)
            {
                return null;
            }
        }

        internal static FSharpFunc<TInput, FSharpOption<TResult>> constNone<TInput, TResult>()
        {
            return new FormModule.ConstNone<TInput, TResult>();
        }

        /// <summary>
        /// Fold step for the mouse scan: the incoming update function is applied to the previous
        /// optional record. Because the updates themselves decide whether to fall back to the empty
        /// record, this step stays a plain application.
        /// </summary>
        [Serializable]
        internal class ApplyMouseUpdate : OptimizedClosures.FSharpFunc<FSharpOption<MouseRecord>, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>, FSharpOption<MouseRecord>>
        {
            internal ApplyMouseUpdate()
            {
            }

            public override FSharpOption<MouseRecord> Invoke(FSharpOption<MouseRecord> m, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> f)
            {
                return f.Invoke(m);
            }
        }

        /// <summary>
        /// Turns a MouseMove event into an update that sets only the location. The buttons held
        /// before the move are kept, and tracking starts from the empty record if the mouse was
        /// None.
        /// </summary>
        [Serializable]
        internal class MouseMoveUpdate : FSharpFunc<System.Windows.Forms.MouseEventArgs, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>>
        {
            public MouseRecord empty;

            internal MouseMoveUpdate(MouseRecord empty)
            {
                this.empty = empty;
            }

            public override FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> Invoke(System.Windows.Forms.MouseEventArgs e)
            {
                System.Drawing.Point location = e.Location;
                return FormModule.withMouse<MouseRecord>(this.empty, FormModule.setLocation(new Pt(location.X, location.Y)));
            }
        }

        /// <summary>
        /// Add half of the add/remove pair that CreateEvent uses to attach its handler to the
        /// form's MouseMove event. The matching Remove class below detaches the same delegate.
        /// </summary>
        internal class AddMouseMove : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal AddMouseMove(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseMove += eventDelegate;
                return null;
            }
        }

        internal class RemoveMouseMove : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RemoveMouseMove(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseMove -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Adapts the curried F# callback that CreateEvent supplies to the two-argument .NET
        /// handler shape. InvokeFast passes the sender and the arguments in one call.
        /// </summary>
        [Serializable]
        internal sealed class MouseMoveInvoker
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback;

            public MouseMoveInvoker(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, System.Windows.Forms.MouseEventArgs e)
            {
                FSharpFunc<object, System.Windows.Forms.MouseEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Passed to CreateEvent as the handler factory. It wraps each callback in a new
        /// MouseMoveInvoker so that the form receives a real MouseEventHandler delegate.
        /// </summary>
        [Serializable]
        internal class MouseMoveHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>>, MouseEventHandler>
        {
            internal MouseMoveHandlerFactory()
            {
            }

            public override MouseEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                return new MouseEventHandler(new FormModule.MouseMoveInvoker(callback).Invoke);
            }
        }

        /// <summary>
        /// Turns MouseDown into a press update for the button that went down. The location recorded
        /// by earlier moves is kept.
        /// </summary>
        [Serializable]
        internal class MouseDownUpdate : FSharpFunc<System.Windows.Forms.MouseEventArgs, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>>
        {
            public MouseRecord empty;

            internal MouseDownUpdate(MouseRecord empty)
            {
                this.empty = empty;
            }

            public override FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> Invoke(System.Windows.Forms.MouseEventArgs e)
            {
                return FormModule.pressButtons(this.empty, FormModule.toMouseButton(e.Button));
            }
        }

        /// <summary>
        /// Subscribes the CreateEvent handler to MouseDown on the stored form.
        /// </summary>
        internal class AddMouseDown : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal AddMouseDown(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseDown += eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes the same handler from MouseDown.
        /// </summary>
        internal class RemoveMouseDown : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RemoveMouseDown(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseDown -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Bridges the curried callback to MouseEventHandler for MouseDown, in the same way as the
        /// move invoker.
        /// </summary>
        [Serializable]
        internal sealed class MouseDownInvoker
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback;

            public MouseDownInvoker(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, System.Windows.Forms.MouseEventArgs e)
            {
                FSharpFunc<object, System.Windows.Forms.MouseEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Handler factory for the MouseDown event, which CreateEvent calls once per subscription.
        /// </summary>
        [Serializable]
        internal class MouseDownHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>>, MouseEventHandler>
        {
            internal MouseDownHandlerFactory()
            {
            }

            public override MouseEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                return new MouseEventHandler(new FormModule.MouseDownInvoker(callback).Invoke);
            }
        }

        /// <summary>
        /// Turns MouseUp into a release update for the released button. If the state was None, the
        /// release is applied to the empty record.
        /// </summary>
        [Serializable]
        internal class MouseUpUpdate : FSharpFunc<System.Windows.Forms.MouseEventArgs, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>>
        {
            public MouseRecord empty;

            internal MouseUpUpdate(MouseRecord empty)
            {
                this.empty = empty;
            }

            public override FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> Invoke(System.Windows.Forms.MouseEventArgs e)
            {
                return FormModule.releaseButtons(this.empty, FormModule.toMouseButton(e.Button));
            }
        }

        /// <summary>
        /// Subscribes the CreateEvent handler to MouseUp.
        /// </summary>
        internal class AddMouseUp : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal AddMouseUp(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseUp += eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes the handler from MouseUp.
        /// </summary>
        internal class RemoveMouseUp : FSharpFunc<MouseEventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RemoveMouseUp(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(MouseEventHandler eventDelegate)
            {
                this.form.MouseUp -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Bridges the curried callback to MouseEventHandler for MouseUp.
        /// </summary>
        [Serializable]
        internal sealed class MouseUpInvoker
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback;

            public MouseUpInvoker(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, System.Windows.Forms.MouseEventArgs e)
            {
                FSharpFunc<object, System.Windows.Forms.MouseEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Handler factory for the MouseUp event.
        /// </summary>
        [Serializable]
        internal class MouseUpHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>>, MouseEventHandler>
        {
            internal MouseUpHandlerFactory()
            {
            }

            public override MouseEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Windows.Forms.MouseEventArgs, Unit>> callback)
            {
                return new MouseEventHandler(new FormModule.MouseUpInvoker(callback).Invoke);
            }
        }

        /// <summary>
        /// Ignores the event arguments and always yields the clearing update. After a leave, the
        /// program sees a None mouse.
        /// </summary>
        [Serializable]
        internal class MouseLeaveUpdate : FSharpFunc<System.EventArgs, FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>>
        {
            internal MouseLeaveUpdate()
            {
            }

            public override FSharpFunc<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> Invoke(System.EventArgs a)
            {
                return FormModule.constNone<FSharpOption<MouseRecord>, MouseRecord>();
            }
        }

        /// <summary>
        /// Subscribes to MouseLeave. That event uses the plain EventHandler type, unlike the mouse
        /// button and move events.
        /// </summary>
        internal class AddMouseLeave : FSharpFunc<EventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal AddMouseLeave(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.form.MouseLeave += eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes the handler from MouseLeave.
        /// </summary>
        internal class RemoveMouseLeave : FSharpFunc<EventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RemoveMouseLeave(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.form.MouseLeave -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Bridges the curried callback to EventHandler for MouseLeave.
        /// </summary>
        [Serializable]
        internal sealed class MouseLeaveInvoker
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback;

            public MouseLeaveInvoker(FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, System.EventArgs e)
            {
                FSharpFunc<object, System.EventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Handler factory for the MouseLeave event, producing an EventHandler delegate.
        /// </summary>
        [Serializable]
        internal class MouseLeaveHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>>, EventHandler>
        {
            internal MouseLeaveHandlerFactory()
            {
            }

            public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback)
            {
                return new EventHandler(new FormModule.MouseLeaveInvoker(callback).Invoke);
            }
        }

        /// <summary>
        /// Reads the client size at the moment the event fires and converts it to Sz. The event
        /// arguments are not used.
        /// </summary>
        internal class ReadClientSize : FSharpFunc<EventArgs, Sz>
        {
            public Form form;

            internal ReadClientSize(Form form)
            {
                this.form = form;
            }

            public override Sz Invoke(EventArgs args)
            {
                System.Drawing.Size clientSize = this.form.ClientSize;
                return new Sz(clientSize.Width, clientSize.Height);
            }
        }

        /// <summary>
        /// Subscribes to ClientSizeChanged, the source of the size stream.
        /// </summary>
        internal class AddClientSizeChanged : FSharpFunc<EventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal AddClientSizeChanged(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.form.ClientSizeChanged += eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes the handler from ClientSizeChanged.
        /// </summary>
        internal class RemoveClientSizeChanged : FSharpFunc<EventHandler, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RemoveClientSizeChanged(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.form.ClientSizeChanged -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Bridges the curried callback to EventHandler for ClientSizeChanged.
        /// </summary>
        [Serializable]
        internal sealed class ClientSizeInvoker
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback;

            public ClientSizeInvoker(FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, System.EventArgs e)
            {
                FSharpFunc<object, System.EventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Handler factory for the ClientSizeChanged event.
        /// </summary>
        [Serializable]
        internal class ClientSizeHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>>, EventHandler>
        {
            internal ClientSizeHandlerFactory()
            {
            }

            public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<System.EventArgs, Unit>> callback)
            {
                return new EventHandler(new FormModule.ClientSizeInvoker(callback).Invoke);
            }
        }

        /// <summary>
        /// Callback given to DrawingModule.draw. It renders the program's drawing at the origin of
        /// the graphics surface it is handed.
        /// </summary>
        [Serializable]
        internal class RenderImage : FSharpFunc<System.Drawing.Graphics, Unit>
        {
            public Drawing img;

            internal RenderImage(Drawing img)
            {
                this.img = img;
            }

            public override Unit Invoke(System.Drawing.Graphics gr)
            {
                DrawingModule.render(this.img, PtModule.empty, gr);
                return null;
            }
        }

        /// <summary>
        /// Paints one drawing onto the form. It draws the image into a canvas the size of the
        /// current client area, puts that canvas on a wheat background, and renders the result at
        /// the origin.
        /// </summary>
        internal class RenderToForm : FSharpFunc<Drawing, Unit>
        {
            public System.Windows.Forms.Form form;

            internal RenderToForm(System.Windows.Forms.Form form)
            {
                this.form = form;
            }

            public override Unit Invoke(Drawing img)
            {
                // The canvas size comes from the form at paint time, not from the WindowState that
                // produced the drawing, so it matches the area actually being painted.
                System.Drawing.Size clientSize = this.form.ClientSize;
                Sz size = new Sz(clientSize.Width, clientSize.Height);
                // Drawings that arrive after the form is disposed are dropped. Without this check,
                // CreateGraphics would be called on a disposed form.
                if (!this.form.IsDisposed)
                {
                    // A fresh Graphics is created for each drawing and is released in the finally
                    // block, even if rendering throws.
                    System.Drawing.Graphics gr = this.form.CreateGraphics();
                    try
                    {
                        // Wraps the image in a drawing of the client size, whose content is
                        // produced by RenderImage.
                        Drawing drawing = DrawingModule.draw<Unit>(size, new FormModule.RenderImage(img));
                        // The wheat background is applied beneath the program's drawing, covering
                        // what earlier drawings left in the client area.
                        Drawing onWheat = DrawingModule.background(drawing, System.Drawing.Color.Wheat);
                        DrawingModule.render(onWheat, PtModule.empty, gr);
                        return null;
                    }
                    finally
                    {
                        // Releases the Graphics created for this drawing only.
                        gr.Dispose();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Fold step for the window-state scan. It applies each size or mouse update to the
        /// previous state, so the most recent update of each kind is the one that shows.
        /// </summary>
        [Serializable]
        internal class ApplyWindowUpdate : OptimizedClosures.FSharpFunc<WindowState, FSharpFunc<WindowState, WindowState>, WindowState>
        {
            internal ApplyWindowUpdate()
            {
            }

            public override WindowState Invoke(WindowState w, FSharpFunc<WindowState, WindowState> f)
            {
                return f.Invoke(w);
            }
        }

        /// <summary>
        /// Mouse stream values become WindowState updates that keep the size and replace only
        /// the mouse. A None value clears the mouse.
        /// </summary>
        [Serializable]
        internal class SetMouse : OptimizedClosures.FSharpFunc<FSharpOption<MouseRecord>, WindowState, WindowState>
        {
            internal SetMouse()
            {
            }

            public override WindowState Invoke(FSharpOption<MouseRecord> m, WindowState w)
            {
                return new WindowState(m, w.size);
            }
        }

        /// <summary>
        /// Size updates keep the current mouse and replace only the size.
        /// </summary>
        [Serializable]
        internal class SetSize : OptimizedClosures.FSharpFunc<Sz, WindowState, WindowState>
        {
            internal SetSize()
            {
            }

            public override WindowState Invoke(Sz s, WindowState w)
            {
                return new WindowState(w.mouse, s);
            }
        }
    }
}
