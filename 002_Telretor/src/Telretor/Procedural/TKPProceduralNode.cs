using System;
using System.Collections.Generic;

namespace Telretor.Procedural {

	/** Main node object in the procedural graph.
	 * The subclasses are used as base classes for value carrier nodes.
	 */
	public abstract class Node {
		public static void Connect<T> (Out<T> output, In<T> input) {
			if (output != null && input != null) {
				input.Up = output;
				output.Down.Add(input);
			}
		}
		public abstract void Evaluate (Output output);
	}


	/** Input port base class. Provides type-parameter-independent connection checking ("which input
	 * ports / value nodes are affected by changes in this input?")
	 */
	public class Input {
		private Output[] affectedOuts;

		public Input(Output[] affected) {
			affectedOuts = affected;
		}
		public Output[] AffectedOuts { get { return affectedOuts; } }
		public void Propagate () {
			foreach (Output output in affectedOuts) {
				output.MarkDirty();
			}
		}

		public void AddAffectedOutput(Output output) {
			var copied = new List<Output>(affectedOuts);
			copied.Add(output);
			affectedOuts = copied.ToArray();
		}
	}

	/** Input port, type-parameter-dependent.
	 */
	public class In<T> : Input {
		public In(T defaultValue, params Output[] affected) : base(affected) {
			val = defaultValue;
		}

		private Out<T> up;
		private T val;

		/** Gets or sets the current value that this input works with. If this input port has a value
		 *  output port linked with it, the value is taken from the output port; otherwise the value
				 *  is read from / written to the stored default / manually set value.
		 */
		public T Value {
			get { return Up != null ? Up.Value : val; }
			set { 
				if (val == null || !val.Equals(value)) {
					val = value;
					if (Up == null) Propagate();
				}
			}
		}

		/** Up port of this input, or null if there is no value linkage.
		 */
		public Out<T> Up {
			get { return up; }
			set {
				if (value != up) {
					up = value;
					Propagate();
				}
			}
		}
	}


	/** Output port base class. Provides type-independent logic about marking value nodes as dirty ("which
	 * input ports should be updated, if this output port is marked dirty?").
	 */
	public abstract class Output {
		protected abstract void OnMarkDirty();
		protected bool Dirty = true;
		protected Node Owner;
		public Output (Node owner) {
			Owner = owner;
		}
		public void MarkDirty () {
			Dirty = true;
			OnMarkDirty();
		}
	}

	/** Output port, type-parameter-dependent. Used by value nodes.
	 */
	public class Out<T> : Output {
		public Out (Node owner) : base(owner) {}
		public List<In<T>> Down = new List<In<T>>();
		private T val;
		private bool evaluating;

		/** Gets or sets the current value of this output port. If this port is dirty, value getter
		 *  will start auto-evaluation of the node that this port is a part of.
		 */
		public T Value {
			get {
				if (Dirty && !evaluating) {
					evaluating = true;
					Owner.Evaluate(this);
					evaluating = false;
				}
				return val;
			}
			set {
				val = value;
				Dirty = false;
			}
		}

		protected override void OnMarkDirty () {
			foreach (var input in Down) {
				input.Propagate();
			}
		}
	}

	/** Most simple value node. Takes input value and copies it to the output port.
	 */
	public class ValueNode<T> : Node {
		public ValueNode(T defaultValue) {
			OutValue = new Out<T>(this);
			InValue = new In<T>(defaultValue, OutValue);
		}

		public In<T> InValue;
		public Out<T> OutValue;

		public override void Evaluate (Output output) {
			OutValue.Value = InValue.Value;
		}
	}

	public abstract class CoercionNode<T1, T2> : Node {
		public CoercionNode(T1 defaultValue) {
			OutValue = new Out<T2>(this);
			InValue = new In<T1>(defaultValue, OutValue);
		}

		public In<T1> InValue;
		public Out<T2> OutValue;
	}

	public class FloatToEnum<T> : CoercionNode<float, T> {
		public FloatToEnum(float defaultValue) : base(defaultValue) {
		}

		public override void Evaluate (Output output) {
			OutValue.Value = (T)Enum.ToObject(typeof(T), (int)InValue.Value);
		}
	}

	/** A node that converts a value using update-local callback function.
	 */
	public class ConversionNode<T1, T2> : CoercionNode<T1, T2> {
		Func<T1, T2> OnConvert;

		public ConversionNode(T1 defaultValue, Func<T1, T2> onConv) : base(defaultValue) {
			OnConvert = onConv;
		}
		public override void Evaluate (Output output) {
			OutValue.Value = OnConvert(InValue.Value);
		}
	}
}
