/*
 * Stores named values that can be indexed, reading and writing them through the function-processor
 * interface. Each name maps to a tree of ValueObj nodes keyed by integer index: a plain name lives
 * at the root, and name[1,2] lives two levels below it. Globals registered with an action are
 * re-evaluated by Reset. Snapshots clone every tree so the state can be restored later. Write adds
 * new names only when CreateUnknownValues is set.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using torneTec.EIF;
using torneTec.EIF.Action;
using torneTec.EIF.Container;



namespace torneTec.EIF.Action
{
	public class FunctionProcessorValueContainer<T> : FunctionProcessorBase where T : ValueType
	{
		/// <summary>
		/// One node of a value tree. Its ActionBase and Flags are handed to every child created
		/// under it, and ActionBase is null for values that Write created.
		/// </summary>
		internal class ValueObj
		{
			public readonly IFunctionProcessor iFunctionProcessor;
			public readonly ActionBase<T> ActionBase;
			public readonly Container.Container Flags;
			public ValueType Value = ValueType.Invalid;
			public Dictionary<int, ValueObj> Children = new Dictionary<int, ValueObj>();

			/// <summary>
			/// The root's own Value stays Invalid, and the given Value goes to the node at the end
			/// of Index. With an empty Index, that node is the root.
			/// </summary>
			public ValueObj(ValueType Value, ValueType[] Index, IFunctionProcessor iFunctionProcessor, ActionBase<T> ActionBase, Container.Container Flags)
			{
				this.Value = ValueType.Invalid;
				this.iFunctionProcessor = iFunctionProcessor;
				this.ActionBase = ActionBase;
				this.Flags = Flags;

				Set(Index, Value);
			}
			public ValueObj(ValueType Value, IFunctionProcessor iFunctionProcessor, ActionBase<T> ActionBase, Container.Container Flags)
			{
				this.Value = Value;
				this.iFunctionProcessor = iFunctionProcessor;
				this.ActionBase = ActionBase;
				this.Flags = Flags;
			}

			public void Reset()
			{
				Value = ValueType.Invalid;
				// Value is cleared before GetValue runs, and GetValue's result is not stored here.
				ActionBase.GetValue(iFunctionProcessor, Flags);
			}

			public ValueType Get()
			{
				return Value.New(Value.ValueValid, false);
			}

			public ValueType Get(ValueType[] index)
			{
				ValueObj child = this;

				foreach (ValueType i in index)
				{
					int k = i;
					if (!child.Children.ContainsKey(k))
					{
						// A missing index yields New(false, false) on this root's Value, not on
						// the last node reached.
						return Value.New(false, false);
					}
					child = child.Children[k];
				}
				return child.Value.New(child.Value.ValueValid, false);
			}

			public void Set(ValueType Value)
			{
				this.Value = Value;
			}

			public void Set(ValueType[] index, ValueType Value)
			{
				ValueObj child = this;

				foreach (ValueType i in index)
				{
					int k = i;
					if (!child.Children.ContainsKey(k))
					{
						// Missing levels are created on the way down with Invalid values, so
						// writing x[3,4] also creates x[3] as an Invalid node.
						child.Children.Add(k, new ValueObj(ValueType.Invalid, iFunctionProcessor, ActionBase, Flags));
					}
					child = child.Children[k];
				}
				child.Value = Value;
			}

			public void Invalidate()
			{
				Value = ValueType.Invalid;
			}
			/// <summary>
			/// Builds new nodes for the whole tree, passing the Value, processor, ActionBase and
			/// Flags fields to each new node as they are.
			/// </summary>
			public ValueObj Clone()
			{
				ValueObj retVal = new ValueObj(Value, iFunctionProcessor, ActionBase, Flags);
				foreach (KeyValuePair<int, ValueObj> child in Children)
				{
					retVal.Children.Add(child.Key, child.Value.Clone());
				}
				return retVal;
			}
		}

		public class Snapshot
		{
			internal Dictionary<string, ValueObj> Values;

			/// <summary>
			/// Because each tree is cloned, later writes to the live values do not reach the
			/// snapshot's nodes.
			/// </summary>
			internal Snapshot(Dictionary<string, ValueObj> Snapshot)
			{
				Values = new Dictionary<string, ValueObj>();
				foreach (KeyValuePair<string, ValueObj> v in Snapshot)
				{
					Values.Add(v.Key, v.Value.Clone());
				}
			}
		}

		/// <summary>
		/// When false, Write refuses any name that is not already in Values.
		/// </summary>
		public bool CreateUnknownValues;

		private Dictionary<string, ValueObj> Values = new Dictionary<string, ValueObj>();
		private Dictionary<int, Dictionary<string, ValueObj>> SnapShots = new Dictionary<int, Dictionary<string, ValueObj>>();

		private List<string> Globals = new List<string>();

		public FunctionProcessorValueContainer() { }

		public FunctionProcessorValueContainer(bool CreateUnknownValues)
		{
			this.CreateUnknownValues = CreateUnknownValues;
		}

		public bool RegisterGlobals(IFunctionProcessor iFunctionProcessor, Dictionary<string, string> Globals, Container.Container Flags)
		{
			bool retVal = true;
			foreach (KeyValuePair<string, string> globalValue in Globals)
			{
				//name ohne leerzeichen
				string strname = globalValue.Key.Replace(" ", "");
				ActionExpression<T>.GetAction(globalValue.Value);

				// Each name is recorded once, so Reset keeps each global a single time.
				if (!this.Globals.Contains(strname))
				{
					this.Globals.Add(strname);
				}
				// An existing value is left as it is, so registering the same global again does
				// not reset it; a value that Write created has no action and is replaced.
				if (!Values.ContainsKey(strname) || null == Values[strname].ActionBase)
				{
					Values[strname] = new ValueObj(ValueType.Invalid, iFunctionProcessor, ActionExpression<T>.GetAction(globalValue.Value), Flags);
					Values[strname].Reset();
				}
			}

			return retVal;
		}
		public bool Reset()
		{
			// Only globals survive and every other name is dropped. Each name in Globals must
			// still be in Values, or the indexer throws KeyNotFoundException.
			Dictionary<string, ValueObj> tmp = new Dictionary<string, ValueObj>();
			foreach (string name in Globals)
			{
				tmp.Add(name, Values[name]);
			}
			Values = tmp;

			// All globals are invalidated before any is re-evaluated, so an action that reads
			// another global sees Invalid instead of that global's old value. The children of each
			// global are kept.
			foreach (ValueObj obj in tmp.Values)
			{
				obj.Set(ValueType.Invalid);
			}
			foreach (ValueObj obj in tmp.Values)
			{
				obj.Reset();
			}
			return true;
		}

		/// <summary>
		/// Unlike Reset(), this also clears the node's children. A name that is not stored gives
		/// false.
		/// </summary>
		public bool Reset(string name)
		{
			if (!Values.ContainsKey(name))
			{
				return false;
			}
			Values[name].Value = ValueType.Invalid;
			Values[name].Children.Clear();
			return true;
		}

		public Snapshot GetSnapShot()
		{
			return new Snapshot(Values);
		}
		public void RestoreSnapShot(Snapshot Snap)
		{
			// The snapshot's own trees become the live ones, so later writes change that snapshot
			// too. RestoreCopySnapShot clones them first, so the snapshot can be restored again.
			Values = Snap.Values;
		}
		public void RestoreCopySnapShot(Snapshot Snap)
		{
			Snapshot newSnap = new Snapshot(Snap.Values);
			Values = newSnap.Values;
		}

		#region FunctionProcessor

		public override bool Write(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, ValueType Value, Container.Container Flags)
		{
			// Any parameter for which !p is true rejects the write before the name is looked up.
			foreach (ValueType p in Parameter)
			{
				if (!p)
				{
					return false;
				}
			}
			if (!Values.ContainsKey(Name))
			{
				if(!CreateUnknownValues)
					return false;
				else
				{
					// A value created here has no action; RegisterGlobals replaces it if the name
					// becomes a global.
					Values.Add(Name, new ValueObj(Value, Parameter.ToArray(), null, null, Flags));
					return true;
				}
			}
			// An existing name is written at the index path, and Set creates any missing levels.
			Values[Name].Set(Parameter.ToArray(), Value);
			return true;
		}

		public override bool Read(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			foreach (ValueType p in Parameter)
			{
				if (!p)
				{
					Value = ValueType.Invalid;
					return false;
				}
			}
			if (!Values.ContainsKey(Name))
			{
				Value = ValueType.Invalid;
				return false;
			}
			// An unknown name gives false with Invalid, but a known name with a missing index
			// gives true with the result of Get.
			Value = Values[Name].Get(Parameter.ToArray());
			return true;
		}

		#endregion
		/// <summary>
		/// Builds text such as x[1,2] from the name and the integer form of each parameter. With no
		/// parameters it returns the bare name, and any invalid parameter gives null.
		/// </summary>
		private string GetIdentifier(string Name, IList<ValueType> Parameter)
		{
			string retVal = Name;
			if (Parameter.Count == 0)
			{
				return Name;
			}
			retVal += "[";
			string sep = "";
			foreach (ValueType p in Parameter)
			{
				if (!p.ValueValid)
					return null;
				retVal += sep + ((int)p).ToString();
				sep = ",";
			}
			return retVal + "]";
		}
	}
}
