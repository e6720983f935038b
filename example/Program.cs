// Plays the list-monitor host's part: loads the columns named in a configuration file, runs them on
// the stand-in controller of stubs/ while standard input changes variables and edits cells, then
// prints the grid.
using System;
using System.Collections.Generic;
using System.Xml;
using BelneVel.KRCListMonitor;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using PlugInInterfaces;


namespace BelneVel.KRCListMonitor.Example
{
	public class Program
	{
		/// <summary>
		/// Each Column element under the root of the file named by args[0] becomes one grid column,
		/// in file order. Its Class attribute names a type that is looked up in the assembly
		/// holding MarkerDefinition, under the BelneVel.KRCListMonitor namespace.
		/// </summary>
		public static void Main(string[] args)
		{
			XmlDocument doc = new XmlDocument();
			RobotStandIn robot = new RobotStandIn();
			KrcModelStandIn model = new KrcModelStandIn();
			List<IKLMColumnData> columns = new List<IKLMColumnData>();
			IKLMColumnData column;
			string line;
			string[] parts;
			int i;
			int row;

			doc.Load(args[0]);
			foreach(XmlNode node in doc.DocumentElement.SelectNodes("Column"))
			{
				Type type = typeof(MarkerDefinition).Assembly.GetType("BelneVel.KRCListMonitor." + node.Attributes["Class"].Value);
				column = (IKLMColumnData) Activator.CreateInstance(type);
				// The list position becomes the column number, so e.Col in OnDataChanged and the
				// column index of an edit command refer to the same column.
				column.Col = columns.Count;
				column.LowerBound = int.Parse(node.Attributes["Lower"].Value);
				column.UpperBound = int.Parse(node.Attributes["Upper"].Value);
				column.Robot = robot;
				column.KrcModel = model;
				column.Node = node;
				column.KLMDataChanged += OnDataChanged;
				columns.Add(column);
			}
			// Refresh starts only after every column is fully set up and subscribed, so no change
			// is reported to a column without its handler.
			foreach(IKLMColumnData c in columns)
			{
				c.StartDataRefresh();
			}

			while((line = Console.ReadLine()) != null)
			{
				if(line.StartsWith("edit "))
				{
					// "edit ROW COL TEXT" splits into at most four parts, so the text keeps its
					// spaces: "edit 3 1 door closed" edits row 3 of column 1 with "door closed".
					parts = line.Split(new char[]{' '}, 4);
					column = columns[int.Parse(parts[2])];
					if(column.IsEditable)
					{
						Console.WriteLine(column.SetValue(int.Parse(parts[1]), parts[3]));
					}
					else
					{
						Console.WriteLine("column " + parts[2] + " is not editable");
					}
				}
				else if(line.IndexOf('=') > 0)
				{
					i = line.IndexOf('=');
					robot.KRLVariables[line.Substring(0, i)].RawValue = line.Substring(i + 1);
				}
			}

			// Grid rows start at 1, and column 0's bounds set the row count: Lower 5 and Upper 8
			// give rows 1 to 4.
			for(row = 1; row <= columns[0].UpperBound - columns[0].LowerBound + 1; row++)
			{
				parts = new string[columns.Count];
				for(i = 0; i < columns.Count; i++)
				{
					parts[i] = columns[i].GetValue(row).ToString();
				}
				Console.WriteLine(string.Join(" | ", parts));
			}
			foreach(IKLMColumnData c in columns)
			{
				c.StopDataRefresh();
			}
		}


		/// <summary>
		/// Null data prints a reload notice; otherwise the pushed values are printed.
		/// </summary>
		private static void OnDataChanged(object sender, KLMDataChangedEventArgs e)
		{
			if(e.Data == null)
			{
				Console.WriteLine("column " + e.Col + " reloaded");
			}
			else
			{
				Console.WriteLine("column " + e.Col + " values: " + string.Join(", ", e.Data));
			}
		}
	}
}
