// Stand-in for the robot controller and its variables, which can't be had here: a table of
// variables held as text. It does not evaluate KRL.
using System;
using System.Collections.Generic;
using BelneVel.KRCModel.Robot.Variables;


namespace BelneVel.KRCModel.Robot
{
	public interface IRobot
	{
		KRLVariables KRLVariables { get; }
	}


	public class RobotStandIn : IRobot
	{
		private KRLVariables variables = new KRLVariables();

		public KRLVariables KRLVariables
		{
			get { return this.variables; }
		}
	}
}


namespace BelneVel.KRCModel.Robot.Variables
{
	public class VariableInfo
	{
		private KRLVariables variables;
		private string name;
		private string text;

		internal VariableInfo(KRLVariables variables, string name, string text)
		{
			this.variables = variables;
			this.name = name;
			this.text = text;
		}

		/// <summary>
		/// A write that changes the value raises Changed at once; a write of TRUE or FALSE to an
		/// element NAME[k] also sets bit k of the bit array NAME[].
		/// </summary>
		public object RawValue
		{
			get { return this.text; }
			set
			{
				string s = value.ToString();
				if(s == this.text) return;
				this.text = s;
				this.variables.ElementWritten(this.name, s);
				if(this.Changed != null) this.Changed(this, EventArgs.Empty);
			}
		}

		public event EventHandler Changed;
	}


	public class KRLVariables
	{
		private Dictionary<string, VariableInfo> table = new Dictionary<string, VariableInfo>();

		/// <summary>
		/// A variable is made on first use: a bit array NAME[] as 256 FALSE bits, 'B00...0', any
		/// other as "".
		/// </summary>
		public VariableInfo this[string name]
		{
			get
			{
				VariableInfo vi;
				if(!this.table.TryGetValue(name, out vi))
				{
					vi = new VariableInfo(this, name, name.EndsWith("[]") ? "'B" + new string('0', 256) + "'" : "");
					this.table[name] = vi;
				}
				return vi;
			}
		}

		/// <summary>
		/// Gives back the text held under the expression itself.
		/// </summary>
		public string ShowExpression(string expression)
		{
			return this[expression].RawValue.ToString();
		}

		internal void ElementWritten(string name, string text)
		{
			int open = name.LastIndexOf('[');
			int k;
			if(open < 0 || !name.EndsWith("]") || (text != "TRUE" && text != "FALSE")) return;
			if(!int.TryParse(name.Substring(open + 1, name.Length - open - 2), out k)) return;
			VariableInfo array = this[name.Substring(0, open) + "[]"];
			string bits = array.RawValue.ToString();
			// Bit k stands at index k + 1, after the leading 'B.
			array.RawValue = bits.Substring(0, k + 1) + (text == "TRUE" ? "1" : "0") + bits.Substring(k + 2);
		}
	}
}
