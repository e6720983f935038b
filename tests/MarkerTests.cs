using System.Xml;
using BelneVel.KRCListMonitor;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using PlugInInterfaces;
using Xunit;


namespace BelneVel.KRCListMonitor.Tests
{
	public class MarkerTests
	{
		private RobotStandIn robot = new RobotStandIn();
		private KrcModelStandIn model = new KrcModelStandIn();

		/// <summary>
		/// Sets a column up as the host does.
		/// </summary>
		private T Column<T>(int lower, int upper, string xml) where T : IKLMColumnData, new()
		{
			T column = new T();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Column>" + xml + "</Column>");
			column.Col = 0;
			column.LowerBound = lower;
			column.UpperBound = upper;
			column.Robot = this.robot;
			column.KrcModel = this.model;
			column.Node = doc.DocumentElement;
			column.StartDataRefresh();
			return column;
		}

		[Fact]
		public void IndexLabelsFbOnlThenFlagNumbers()
		{
			MarkerIndexVW column = Column<MarkerIndexVW>(5, 8, "");
			Assert.Equal("FB_ONL", column.GetValue(1));
			Assert.Equal("5", column.GetValue(2));
			Assert.Equal("7", column.GetValue(4));
		}
	}
}
