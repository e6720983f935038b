// Stand-in for the list-monitor host's plug-in contract, which can't be had here: only the members
// that the column plug-ins, the example and the tests use.
using System;
using System.Xml;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;


namespace PlugInInterfaces
{
	public interface IKLMColumnData
	{
		int Col { set; }
		int LowerBound { get; set; }
		int UpperBound { get; set; }
		bool IsEditable { get; }
		bool IsEditableInAutomaticMode { get; }
		IRobot Robot { set; }
		IKRCModel KrcModel { set; }
		XmlNode Node { set; }

		object GetValue(int gridRow);
		bool SetValue(int gridRow, object val);
		void StartDataRefresh();
		void StopDataRefresh();

		event KLMDataChangedEventHandler KLMDataChanged;
		event EventHandler KLMEditableChanged;
	}


	public delegate void KLMDataChangedEventHandler(object sender, KLMDataChangedEventArgs e);


	/// <summary>
	/// Null data asks the host to reload the column through GetValue.
	/// </summary>
	public class KLMDataChangedEventArgs : EventArgs
	{
		private int col;
		private object[] data;

		public KLMDataChangedEventArgs(int col, object[] data)
		{
			this.col = col;
			this.data = data;
		}

		public int Col
		{
			get { return this.col; }
		}

		public object[] Data
		{
			get { return this.data; }
		}
	}
}
