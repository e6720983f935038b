using System.Xml;
using BelneVel.KRCListMonitor;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using PlugInInterfaces;
using Xunit;


namespace BelneVel.KRCListMonitor.Tests
{
	public class MarkerTests
	{
		private static readonly string NoBits = "'B" + new string('0', 256) + "'";

		private RobotStandIn robot = new RobotStandIn();
		private KrcModelStandIn model = new KrcModelStandIn();

		/// <summary>
		/// Sets a column up as the host does, short of StartDataRefresh.
		/// </summary>
		private T Column<T>(int lower, int upper, string xml) where T : IKLMColumnData, new()
		{
			T column = new T();
			XmlDocument doc = new XmlDocument();
			// An empty xml argument still yields an empty Column element as the node.
			doc.LoadXml("<Column>" + xml + "</Column>");
			column.Col = 0;
			column.LowerBound = lower;
			column.UpperBound = upper;
			column.Robot = this.robot;
			column.KrcModel = this.model;
			column.Node = doc.DocumentElement;
			return column;
		}

		private void Set(string name, string value)
		{
			// Writing the value already held raises no Changed event.
			this.robot.KRLVariables[name].RawValue = value;
		}

		[Fact]
		public void DefinitionShowsFlagsFromLowerBoundAndReloadsOncePerClearedMarker()
		{
			MarkerDefinition column = Column<MarkerDefinition>(5, 8, "");
			int reloads = 0;
			Set("GetCycDef(5)", "\"$IN[1]\"");
			Set("GetCycDef(6)", "\"$IN[2] AND $IN[3]\"");
			// Row 1 reads flag 5, the lower bound; row 2 reads flag 6. The stored quotes are
			// dropped.
			Assert.Equal("$IN[1]", column.GetValue(1));
			Assert.Equal("$IN[2] AND $IN[3]", column.GetValue(2));

			column.KLMDataChanged += delegate(object sender, KLMDataChangedEventArgs e) { Assert.Null(e.Data); reloads++; };
			column.StartDataRefresh();
			// Starting twice must still give one reload per change.
			column.StartDataRefresh();
			Set("$CYCFLAG_CHANGED[3]", "TRUE");
			// The running column cleared the marker that the write set.
			Assert.Equal(NoBits, this.robot.KRLVariables["$CYCFLAG_CHANGED[]"].RawValue);
			Assert.Equal(1, reloads);

			column.StopDataRefresh();
			Set("$CYCFLAG_CHANGED[3]", "TRUE");
			// Once stopped, the bit stays set: k = 3 sits at index 4, giving 'B001 and then 253
			// zeros.
			Assert.Equal("'B001" + new string('0', 253) + "'", this.robot.KRLVariables["$CYCFLAG_CHANGED[]"].RawValue);
			Assert.Equal(1, reloads);
		}

		[Fact]
		public void DefinitionVWShowsFbOnlFlagFirstAndDefaultsItTo254()
		{
			Set("GetCycDef(10)", "\"$IN[10]\"");
			Set("GetCycDef(5)", "\"$IN[5]\"");
			Set("GetCycDef(254)", "\"$IN[254]\"");
			MarkerDefinitionVW column = Column<MarkerDefinitionVW>(5, 8, "<FB_ONL>10</FB_ONL>");
			Assert.Equal("$IN[10]", column.GetValue(1));
			Assert.Equal("$IN[5]", column.GetValue(2));
			Assert.Equal("$IN[254]", Column<MarkerDefinitionVW>(5, 8, "").GetValue(1));
			// With FB_ONL missing or not a number, row 1 falls back to flag 254.
			Assert.Equal("$IN[254]", Column<MarkerDefinitionVW>(5, 8, "<FB_ONL>x</FB_ONL>").GetValue(1));
		}

		[Fact]
		public void IndexLabelsFbOnlThenFlagNumbers()
		{
			MarkerIndexVW column = Column<MarkerIndexVW>(5, 8, "");
			Assert.Equal("FB_ONL", column.GetValue(1));
			// Row r after the first shows flag Lower + r - 2, so row 4 gives 5 + 2 = 7.
			Assert.Equal("5", column.GetValue(2));
			Assert.Equal("7", column.GetValue(4));
		}

		[Fact]
		public void LongTextStoresTrimmedTextUnderFlagKeyAndFallsBackToDefault()
		{
			// The # in Key is replaced by the row's flag number: row 1 is FB_ONL flag 10, giving
			// Text10, and row 3 is flag 6, giving Text6. Row 2 (flag 5) has no stored text and
			// reads the default.
			MarkerLongTextVW column = Column<MarkerLongTextVW>(5, 8, "<FB_ONL>10</FB_ONL><DB Module=\"Flags\" Key=\"Text#\" Default=\"none\"/>");
			Assert.True(column.SetValue(1, " field bus online "));
			Assert.True(column.SetValue(3, "door closed"));
			Assert.Equal("field bus online", this.model.UserText.GetConfigString("Flags", "Text10"));
			Assert.Equal("door closed", this.model.UserText.GetConfigString("Flags", "Text6"));
			Assert.Equal("door closed", column.GetValue(3));
			Assert.Equal("none", column.GetValue(2));
			column.SetValue(3, "");
			// Storing an empty text also brings the default back.
			Assert.Equal("none", column.GetValue(3));
		}

		[Fact]
		public void ValueShowsEachRowsFlagAndStartsTheDefinitionReload()
		{
			MarkerDefinitionVW definitions = Column<MarkerDefinitionVW>(5, 8, "");
			MarkerValueVW values = Column<MarkerValueVW>(5, 8, "<FB_ONL>254</FB_ONL>");
			object[] data = null;
			int reloads = 0;
			char[] bits = new string('0', 256).ToCharArray();
			// Before StartDataRefresh the value column reads as empty.
			Assert.Equal("", values.GetValue(2));

			values.KLMDataChanged += delegate(object sender, KLMDataChangedEventArgs e) { data = e.Data; };
			definitions.KLMDataChanged += delegate(object sender, KLMDataChangedEventArgs e) { reloads++; };
			definitions.StartDataRefresh();
			values.StartDataRefresh();
			// The char array is zero-based, so bits[k - 1] is flag k; this sets flags 6 and 254.
			bits[6 - 1] = '1';
			bits[254 - 1] = '1';
			Set("$CYCFLAG[]", "'B" + new string(bits) + "'");
			// Row 1 is FB_ONL flag 254 (TRUE), then flags 5, 6 and 7, all pushed in one event.
			Assert.Equal(new object[] { "TRUE", "FALSE", "TRUE", "FALSE" }, data);
			Assert.Equal("TRUE", values.GetValue(1));
			Assert.Equal("FALSE", values.GetValue(2));
			Assert.Equal("TRUE", values.GetValue(3));
			// After the flag array changed, the changed markers are back to zero and the
			// definition column asked for exactly one reload.
			Assert.Equal(NoBits, this.robot.KRLVariables["$CYCFLAG_CHANGED[]"].RawValue);
			Assert.Equal(1, reloads);
		}
	}
}
