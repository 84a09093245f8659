/*
 * Turns a signal of optional mouse records into higher-level signals. Button predicates test bit
 * flags in a record. click pairs successive samples and feeds a per-pair test into an edge
 * detector. target combines a left-button capture signal with a hit signal inside a delayed signal
 * computation. The nested function classes hold the values each step needs, and target's chain
 * runs DelayedTarget, then BindHit, then PickTarget, which wraps the chosen value in a
 * ConstantFrame signal. A None sample counts as no button pressed.
 */
namespace Qualerel {
  using System;
  using System.Diagnostics;
  using Microsoft.FSharp.Core;
  
  
  /// <summary>
  ///This module represents mouse inputs within the simulation. Clients may write
  ///mouse interactions with objects as functions of mouse signals.
  ///
  ///The events operate w.r.t. the coordinate system defined by a ViewPort.
  ///</summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  [global::Microsoft.FSharp.Core.CompilationRepresentation(global::Microsoft.FSharp.Core.CompilationRepresentationFlags.ModuleSuffix)]
  public static class MouseModule {
    internal static MouseButton buttons(MouseRecord m) {
      return m.buttons;
    }
    
    /// <summary>
    ///True if F is set.
    ///</summary>
    [CompilationArgumentCounts(new int[] {
            1, 
            1})]
    internal static bool hasFlag(MouseButton f, MouseButton e) {
      // True only when every bit of f is also set in e; for f = Left|Right and e = Left the masked
      // value is Left, so the result is false. An f with no bits set always yields true.
      return (e & f) == f;
    }
    
    /// <summary>
    ///Returns true if the btn set.
    ///</summary>
    public static FSharpFunc<MouseRecord, bool> isDown(MouseButton btn) {
      // Returns the test as a function value so it can be handed to option and signal combinators,
      // as click and target do.
      return new MouseModule.IsDownPredicate(btn);
    }
    
    /// <summary>
    ///Return the location of the cursor as a point.
    ///</summary>
    public static Pt location(MouseRecord m) {
      return m.location;
    }
    
    /// <summary>
    ///Returns a boolean signal representing a click on the specified mouse
    ///button.
    ///</summary>
    [CompilationArgumentCounts(new int[] {
            1, 
            1})]
    public static Signal<bool> click(MouseButton btn, Signal<FSharpOption<MouseRecord>> mouse) {
      // The pairwise seed is None, so the very first pair can never count as a click; the per-pair
      // boolean stream is then passed to edge.
      return SignalModule.edge(SignalModule.map<Tuple<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>, bool>(new MouseModule.ClickTest(btn), SignalModule.pairwise<FSharpOption<MouseRecord>>(null, mouse)));
    }
    
    /// <summary>
    ///Will capture an object hit by a click.
    ///</summary>
    [CompilationArgumentCounts(new int[] {
            1, 
            1})]
    public static Signal<a> target<a>(Signal<a> hit, Signal<FSharpOption<MouseRecord>> mouse) {
      // Capture is driven only by the left button, independent of any button elsewhere; a missing
      // mouse sample maps to false through OptionExists.
      FSharpFunc<MouseRecord, bool> p = MouseModule.isDown(MouseButton.Left);
      Signal<FSharpOption<a>> capture = SignalModule.capture<a>(SignalModule.map<FSharpOption<MouseRecord>, bool>(new MouseModule.OptionExists(p), mouse), hit);
      // Delay defers building the bind chain until the computation is run, and the chain reads
      // both capture and hit.
      return SignalModule.signal.Delay<a>(new MouseModule.DelayedTarget<a>(hit, capture));
    }
    
    [Serializable()]
    internal class IsDownPredicate : FSharpFunc<MouseRecord, bool> {
      public MouseButton btn;
      internal IsDownPredicate(MouseButton btn) {
        this.btn = btn;
      }
      public override bool Invoke(MouseRecord x) {
        // Requires all bits of btn, so a combined mask matches only when each of its buttons is
        // down.
        return (x.buttons & btn) == btn;
      }
    }
    
    [Serializable()]
    internal class ClickTest : FSharpFunc<Tuple<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>>, bool> {
      public MouseButton btn;
      internal ClickTest(MouseButton btn) {
        this.btn = btn;
      }
      public override bool Invoke(Tuple<FSharpOption<MouseRecord>, FSharpOption<MouseRecord>> tupledArg) {
        FSharpOption<MouseRecord> current = tupledArg.Item1;
        FSharpOption<MouseRecord> previous = tupledArg.Item2;
        // A null option is None, so a pair whose Item2 is missing yields false whatever Item1
        // holds. Otherwise the result is whether Item1 holds a record with btn down.
        if ((!object.ReferenceEquals(previous, null))) {
          return OptionModule.Exists<MouseRecord>(MouseModule.isDown(btn), current);
        }
        else {
          return false;
        }
      }
    }
    
    [Serializable()]
    internal class OptionExists : FSharpFunc<FSharpOption<MouseRecord>, bool> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<MouseRecord, bool> predicate;
      internal OptionExists(FSharpFunc<MouseRecord, bool> predicate) {
        this.predicate = predicate;
      }
      public override bool Invoke(FSharpOption<MouseRecord> option) {
        // Exists gives false for None, so an absent sample reads as the button being up.
        return OptionModule.Exists<MouseRecord>(predicate, option);
      }
    }
    
    [Serializable()]
    internal class DelayedTarget<a> : FSharpFunc<Unit, Signal<a>> {
      public Signal<a> hit;
      public Signal<FSharpOption<a>> capture;
      internal DelayedTarget(Signal<a> hit, Signal<FSharpOption<a>> capture) {
        this.hit = hit;
        this.capture = capture;
      }
      public override Signal<a> Invoke(Unit unitVar) {
        // Binds the captured option first and the hit signal inside it, so each result depends on
        // both signals.
        return SignalModule.signal.Bind<FSharpOption<a>, a>(capture, new MouseModule.BindHit<a>(this.hit));
      }
    }
    
    [Serializable()]
    internal class BindHit<a> : FSharpFunc<FSharpOption<a>, Signal<a>> {
      public Signal<a> hit;
      internal BindHit(Signal<a> hit) {
        this.hit = hit;
      }
      public override Signal<a> Invoke(FSharpOption<a> captured) {
        return SignalModule.signal.Bind<a, a>(this.hit, new MouseModule.PickTarget<a>(captured));
      }
    }
    
    [Serializable()]
    internal class PickTarget<a> : FSharpFunc<a, Signal<a>> {
      public FSharpOption<a> captured;
      internal PickTarget(FSharpOption<a> captured) {
        this.captured = captured;
      }
      public override Signal<a> Invoke(a hitValue) {
        // Prefers the captured value; only when nothing was captured (None) does the current hit
        // value pass through.
        a v = (object.ReferenceEquals(this.captured, null) ? hitValue : this.captured.Value);
        // Wraps the chosen value in a signal whose function ignores the frame it is given and
        // always returns that value.
        return new Signal<a>(new MouseModule.ConstantFrame<a>(v));
      }
    }
    
    [Serializable()]
    internal class ConstantFrame<a> : FSharpFunc<SignalFrame, a> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public a v;
      internal ConstantFrame(a v) {
        this.v = v;
      }
      public override a Invoke(SignalFrame b) {
        return this.v;
      }
    }
  }
}
