/*
 * Supplies grid columns that describe a range of indexed flags on a robot controller, each
 * implementing IKLMColumnData so a host grid can ask for a cell by row. The host sets Robot,
 * KrcModel, Node and the bounds, calls GetValue per row, and brackets live updates with
 * StartDataRefresh and StopDataRefresh. The classes with the VW suffix put an extra entry, chosen
 * by the FB_ONL element of the XML node, in row 1 and shift the range down one row. MarkerValueVW
 * caches flag states from $CYCFLAG[] and sets $CYCFLAG_CHANGED[1] to TRUE on each change, while
 * both definition columns watch $CYCFLAG_CHANGED[], clear set elements and then ask the grid to
 * reload.
 */
using System;
using System.Xml;
using PlugInInterfaces;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;


namespace BelneVel.KRCListMonitor
{
	/// <summary>
	/// Definition column without the extra row: grid row r shows the controller's GetCycDef result
	/// for index r + LowerBound - 1.
	/// </summary>
	public class MarkerDefinition : IKLMColumnData
	{
		private int col;
		private int lowerBound;
		private int upperBound;
		
		private IRobot robot = null;
		private IKRCModel krcModel = null;

		/// <summary>
		/// Guards the subscription so repeated StartDataRefresh calls add the handler only once.
		/// </summary>
		private bool dataRefreshStarted;
		private VariableInfo infoCycFlagChanged;



		#region IKLMColumnData Member

		private void ReadXml(XmlNode node)
		{
		}


		public int Col
		{
			set { col = value;	}
		}


		public int LowerBound
		{
			get { return lowerBound; }
			set { this.lowerBound = value; }
		}


		public int UpperBound
		{
			get { return upperBound; }
			set { this.upperBound = value; }
		}


		public bool IsEditable
		{
			get { return false;	}
		}


		public bool IsEditableInAutomaticMode
		{
			get { return false;	}
		}


		public IRobot Robot
		{
			set { this.robot = value; }
		}


		public IKRCModel KrcModel
		{
			set { this.krcModel = value; }
		}


		public XmlNode Node
		{
			set { this.ReadXml(value); }
		}


		/// <summary>
		/// Builds a GetCycDef(...) expression and has the controller evaluate it, trimming
		/// surrounding double quotes from the result. With LowerBound 10, row 1 asks for
		/// GetCycDef(10) and row 3 for GetCycDef(12). Robot must be set before this is called.
		/// </summary>
		public object GetValue(int gridRow)
		{
			string s;
			s = "GetCycDef(" + (gridRow + this.lowerBound - 1).ToString() + ")";
			return this.robot.KRLVariables.ShowExpression(s).Trim(new char[]{'\"'});
		}


		public bool SetValue(int gridRow, object val)
		{
			return false;
		}


		/// <summary>
		/// Subscribes to changes of the whole $CYCFLAG_CHANGED[] array; Robot must already be set.
		/// </summary>
		public void StartDataRefresh()
		{
			if(!this.dataRefreshStarted)
			{
				this.infoCycFlagChanged = robot.KRLVariables["$CYCFLAG_CHANGED[]"];
				this.infoCycFlagChanged.Changed += this.OnChanged;
				this.dataRefreshStarted = true;
			}
		}


		/// <summary>
		/// Unsubscribes and drops the variable so a later StartDataRefresh can subscribe again;
		/// does nothing if refresh was never started.
		/// </summary>
		public void StopDataRefresh()
		{
			if( ( this.dataRefreshStarted ) && ( this.infoCycFlagChanged != null ) )
			{
				this.infoCycFlagChanged.Changed -= this.OnChanged;
				this.infoCycFlagChanged = null;
				this.dataRefreshStarted = false;
			}
		}



		/// <summary>
		/// Trims quote and B characters from both ends of the raw value, so "'B0010'" becomes
		/// "0010", then looks for the first '1'. Position i maps to element i + 1 (here element 3),
		/// which is written back as FALSE with any failure ignored, and the grid is not told. Only
		/// when no '1' remains is KLMDataChanged raised for this column with null values, so the
		/// grid reads the cells again through GetValue.
		/// </summary>
		private void OnChanged(object sender, System.EventArgs ea)
		{
			string bits;
			int i;
			KLMDataChangedEventHandler handler;

			bits = ((VariableInfo) sender).RawValue.ToString().Trim(new char[]{'\'', 'B'});
			i = bits.IndexOf('1');
			if(i >= 0)
			{
				try
				{
					robot.KRLVariables["$CYCFLAG_CHANGED[" + (i + 1).ToString() + "]"].RawValue = "FALSE";
				}
				catch
				{
				}
			}
			else
			{
				handler = this.KLMDataChanged;
				if(null != handler) handler(this, new KLMDataChangedEventArgs(col, null));
			}
		}

		
		public event KLMDataChangedEventHandler KLMDataChanged;
		public event EventHandler KLMEditableChanged;

		#endregion
	}





	/// <summary>
	/// Like MarkerDefinition, but row 1 shows the definition at the index read from FB_ONL and row
	/// r from 2 on shows index r + LowerBound - 2.
	/// </summary>
	public class MarkerDefinitionVW : IKLMColumnData
	{
		private int col;
		private int lowerBound;
		private int upperBound;
		
		private IRobot robot = null;
		private IKRCModel krcModel = null;

		private int indexFbOnl;

		private bool dataRefreshStarted;
		private VariableInfo infoCycFlagChanged;



		#region IKLMColumnData Member

		/// <summary>
		/// Reads the FB_ONL element's text as an integer; a null node, a missing element or
		/// non-numeric text all fall back to 254.
		/// </summary>
		private void ReadXml(XmlNode node)
		{
			try
			{
				this.indexFbOnl = int.Parse(node.SelectSingleNode("FB_ONL").InnerText);
			}
			catch
			{
				this.indexFbOnl = 254;
			}
		}


		public int Col
		{
			set { col = value;	}
		}


		public int LowerBound
		{
			get { return lowerBound; }
			set { this.lowerBound = value; }
		}


		public int UpperBound
		{
			get { return upperBound; }
			set { this.upperBound = value; }
		}


		public bool IsEditable
		{
			get { return false;	}
		}


		public bool IsEditableInAutomaticMode
		{
			get { return false;	}
		}


		public IRobot Robot
		{
			set { this.robot = value; }
		}


		public IKRCModel KrcModel
		{
			set { this.krcModel = value; }
		}


		public XmlNode Node
		{
			set { this.ReadXml(value); }
		}



		/// <summary>
		/// With LowerBound 5, row 1 asks for GetCycDef at the FB_ONL index, row 2 for GetCycDef(5)
		/// and row 4 for GetCycDef(7).
		/// </summary>
		public object GetValue(int gridRow)
		{
			string s;
			
			if(gridRow == 1)
			{
				s = "GetCycDef(" + this.indexFbOnl.ToString() + ")";
			}
			else
			{
				s = "GetCycDef(" + (gridRow + this.lowerBound - 2).ToString() + ")";
			}
			return this.robot.KRLVariables.ShowExpression(s).Trim(new char[]{'\"'});
		}


		public bool SetValue(int gridRow, object val)
		{
			return false;
		}

		
		public void StartDataRefresh()
		{
			if(!this.dataRefreshStarted)
			{
				this.infoCycFlagChanged = this.robot.KRLVariables["$CYCFLAG_CHANGED[]"];
				this.infoCycFlagChanged.Changed += this.OnChanged;
				this.dataRefreshStarted = true;
			}
		}


		public void StopDataRefresh()
		{
			if( ( this.dataRefreshStarted ) && ( this.infoCycFlagChanged != null ) )
			{
				this.infoCycFlagChanged.Changed -= this.OnChanged;
				this.infoCycFlagChanged = null;
				this.dataRefreshStarted = false;
			}
		}



		/// <summary>
		/// Clears the first set element of $CYCFLAG_CHANGED[] on each event and notifies the grid
		/// only when none is set.
		/// </summary>
		private void OnChanged(object sender, System.EventArgs ea)
		{
			string bits;
			int i;
			KLMDataChangedEventHandler handler;

			bits = ((VariableInfo) sender).RawValue.ToString().Trim(new char[]{'\'', 'B'});
			i = bits.IndexOf('1');
			if(i >= 0)
			{
				try
				{
					robot.KRLVariables["$CYCFLAG_CHANGED[" + (i + 1).ToString() + "]"].RawValue = "FALSE";
				}
				catch
				{
				}
			}
			else
			{
				handler = this.KLMDataChanged;
				if(null != handler) handler(this, new KLMDataChangedEventArgs(col, null));
			}
		}



		public event KLMDataChangedEventHandler KLMDataChanged;
		public event EventHandler KLMEditableChanged;

		#endregion
	}






	/// <summary>
	/// Index label column for the VW layout: row 1 shows the literal text "FB_ONL" and row r shows
	/// r + LowerBound - 2, matching the rows of the other VW columns. The refresh calls do nothing,
	/// as the labels depend only on the bounds.
	/// </summary>
	public class MarkerIndexVW : IKLMColumnData
	{
		private int col;
		private int lowerBound;
		private int upperBound;
		
		private IRobot robot = null;
		private IKRCModel krcModel = null;


		#region IKLMColumnData Member

		public int Col
		{
			set { col = value;	}
		}


		public int LowerBound
		{
			get { return lowerBound; }
			set { this.lowerBound = value; }
		}


		public int UpperBound
		{
			get { return upperBound; }
			set { this.upperBound = value; }
		}


		public bool IsEditable
		{
			get { return false;	}
		}


		public bool IsEditableInAutomaticMode
		{
			get { return false;	}
		}


		public IRobot Robot
		{
			set { this.robot = value; }
		}


		public IKRCModel KrcModel
		{
			set { this.krcModel = value; }
		}


		public XmlNode Node
		{
			set { this.ReadXml(value); }
		}




		private void ReadXml(XmlNode node)
		{
		}



		public object GetValue(int gridRow)
		{
			if(gridRow == 1)
			{
				return "FB_ONL";
			}
			else
			{
				return (gridRow + this.lowerBound - 2).ToString();
			}
		}


		public bool SetValue(int gridRow, object val)
		{
			return false;
		}

		
		public void StartDataRefresh()
		{

		}


		public void StopDataRefresh()
		{

		}



		public event KLMDataChangedEventHandler KLMDataChanged;
		public event EventHandler KLMEditableChanged;

		#endregion
	}




	/// <summary>
	/// Editable text column whose texts live in the model's user-text configuration under the
	/// module and key read from the DB element.
	/// </summary>
	public class MarkerLongTextVW : IKLMColumnData
	{
		private int col;
		private int lowerBound;
		private int upperBound;
		
		private IRobot robot = null;
		private IKRCModel krcModel = null;

		private string module;
		private string key;
		private string defText;
		private int indexFbOnl;


		#region IKLMColumnData Member

		public int Col
		{
			set { col = value;	}
		}


		public int LowerBound
		{
			get { return lowerBound; }
			set { this.lowerBound = value; }
		}


		public int UpperBound
		{
			get { return upperBound; }
			set { this.upperBound = value; }
		}


		public bool IsEditable
		{
			get { return true;	}
		}


		public bool IsEditableInAutomaticMode
		{
			get { return true;	}
		}


		public IRobot Robot
		{
			set { this.robot = value; }
		}


		public IKRCModel KrcModel
		{
			set { this.krcModel = value; }
		}


		public XmlNode Node
		{
			set { this.ReadXml(value); }
		}



		/// <summary>
		/// A null node returns before anything is read, so module, key, default text and the FB_ONL
		/// index keep their earlier values; missing attributes become empty strings through
		/// ReadAttribute.
		/// </summary>
		private void ReadXml(XmlNode node)
		{
			if (node == null) return;
			module = ReadAttribute(node.SelectSingleNode("DB"), "Module");
			key = ReadAttribute(node.SelectSingleNode("DB"), "Key");
			defText = ReadAttribute(node.SelectSingleNode("DB"), "Default");
			try
			{
				this.indexFbOnl = int.Parse(node.SelectSingleNode("FB_ONL").InnerText);
			}
			catch
			{
				this.indexFbOnl = 254;
			}
		}



		/// <summary>
		/// Returns an empty string when the node or the attribute is missing, since the null access
		/// throws inside the try.
		/// </summary>
		private string ReadAttribute(XmlNode node, string attribute)
		{
			try
			{
				return node.Attributes[attribute].Value;
			}
			catch
			{
				return "";
			}
		}





		/// <summary>
		/// Replaces every '#' in the key with the row's index: with key "Txt#" and LowerBound 1,
		/// row 3 reads "Txt2" and row 1 reads the entry for the FB_ONL index. An empty configured
		/// string falls back to the Default attribute.
		/// </summary>
		public object GetValue(int gridRow)
		{
			string textKey;
			string s;
			
			if(gridRow == 1)
			{
				textKey = this.key.Replace("#", this.indexFbOnl.ToString());
			}
			else
			{
				textKey = this.key.Replace("#", (gridRow + this.lowerBound - 2).ToString());
			}
			s = this.krcModel.UserText.GetConfigString(this.module, textKey);
			if(s.Equals(""))
			{
				s = this.defText;
			}
			return s;
		}


		/// <summary>
		/// Uses the same key mapping as GetValue so a written text is read back from the same
		/// entry; the value is converted to a string and trimmed before storing, and
		/// SetConfigString's result is returned.
		/// </summary>
		public bool SetValue(int gridRow, object val)
		{
			string textKey;
			
			if(gridRow == 1)
			{
				textKey = this.key.Replace("#", this.indexFbOnl.ToString());
			}
			else
			{
				textKey = this.key.Replace("#", (gridRow + this.lowerBound - 2).ToString());
			}
			return this.krcModel.UserText.SetConfigString(val.ToString().Trim(), this.module, textKey);
		}

		
		public void StartDataRefresh()
		{

		}


		public void StopDataRefresh()
		{

		}



		public event KLMDataChangedEventHandler KLMDataChanged;
		public event EventHandler KLMEditableChanged;

		#endregion
	}






	/// <summary>
	/// Value column that keeps TRUE or FALSE strings for each row from $CYCFLAG[] and hands the
	/// whole array to the grid with each change event.
	/// </summary>
	public class MarkerValueVW : IKLMColumnData
	{
		private int col;
		private int lowerBound;
		private int upperBound;
		
		private IRobot robot = null;
		private IKRCModel krcModel = null;

		private int indexFbOnl;

		private VariableInfo infoCycFlag;
		private bool dataRefreshStarted;


		/// <summary>
		/// Entry 0 holds row 1, the FB_ONL flag; entry k holds row k + 1, which is flag k +
		/// LowerBound - 1. Null until StartDataRefresh.
		/// </summary>
		private object[] values;



		#region IKLMColumnData Member

		private void ReadXml(XmlNode node)
		{
			try
			{
				this.indexFbOnl = int.Parse(node.SelectSingleNode("FB_ONL").InnerText);
			}
			catch
			{
				this.indexFbOnl = 254;
			}
		}


		public int Col
		{
			set { col = value;	}
		}


		public int LowerBound
		{
			get { return lowerBound; }
			set { this.lowerBound = value; }
		}


		public int UpperBound
		{
			get { return upperBound; }
			set { this.upperBound = value; }
		}


		public bool IsEditable
		{
			get { return false;	}
		}


		public bool IsEditableInAutomaticMode
		{
			get { return false;	}
		}


		public IRobot Robot
		{
			set { this.robot = value; }
		}


		public IKRCModel KrcModel
		{
			set { this.krcModel = value; }
		}


		public XmlNode Node
		{
			set { this.ReadXml(value); }
		}



		/// <summary>
		/// Returns an empty string until StartDataRefresh creates the cache; entries stay null
		/// until the first change event fills them. Both branches read entry gridRow - 1.
		/// </summary>
		public object GetValue(int gridRow)
		{
			if(this.values == null)
			{
				return "";
			}

			if(gridRow == 1)
			{
				return this.values[0];
			}
			else
			{
				return this.values[gridRow - 1];
			}
		}


		public bool SetValue(int gridRow, object val)
		{
			return false;
		}

		
		/// <summary>
		/// Sizes the cache once to UpperBound - LowerBound + 1 entries: with bounds 1 and 5, five
		/// entries, one for the FB_ONL row and four for flags 1 to 4. The cache is kept across Stop
		/// and Start.
		/// </summary>
		public void StartDataRefresh()
		{
			if(this.values == null)
			{
				this.values = new object[this.upperBound - this.lowerBound + 1];
			}

			if(!this.dataRefreshStarted)
			{
				this.infoCycFlag = this.robot.KRLVariables["$CYCFLAG[]"];
				this.infoCycFlag.Changed += this.OnChanged;
				this.dataRefreshStarted = true;
			}
		}


		public void StopDataRefresh()
		{
			if( ( this.dataRefreshStarted ) && ( this.infoCycFlag != null ) )
			{
				this.infoCycFlag.Changed -= this.OnChanged;
				this.infoCycFlag = null;
				this.dataRefreshStarted = false;
			}
		}



		/// <summary>
		/// Flags are 1-based, so character i - 1 of the trimmed bits is flag i. With bounds 1 and
		/// 5, flags 1 to 4 fill entries 1 to 4, and the character at indexFbOnl - 1 fills entry 0,
		/// so the bit string has to reach that far.
		/// </summary>
		private void OnChanged(object sender, System.EventArgs ea)
		{
			string bits;
			int i;
			KLMDataChangedEventHandler handler;

			bits = ((VariableInfo) sender).RawValue.ToString().Trim(new char[]{'\'', 'B'});

			for(i = this.lowerBound; i <= this.upperBound - 1; i++)
			{
				if(bits[i - 1] == '1')
				{
					this.values[i - this.lowerBound + 1] = "TRUE";
				}
				else
				{
					this.values[i - this.lowerBound + 1] = "FALSE";
				}
			}

			if(bits[indexFbOnl - 1] == '1')
			{
				this.values[0] = "TRUE";
			}
			else
			{
				this.values[0] = "FALSE";
			}

			// Setting $CYCFLAG_CHANGED[1] to TRUE on every update is what the definition columns
			// observe and clear; the grid then receives the filled array.
			robot.KRLVariables["$CYCFLAG_CHANGED[1]"].RawValue = "TRUE";

			handler = this.KLMDataChanged;
			if(null != handler) handler(this, new KLMDataChangedEventArgs(col, values));
		}




		public event KLMDataChangedEventHandler KLMDataChanged;
		public event EventHandler KLMEditableChanged;

		#endregion
	}


}
