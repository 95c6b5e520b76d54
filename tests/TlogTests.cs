/*
 * Tests XML serialization of SerializedTlog and the factories that build report objects from a
 * plug-in assembly. Records are written as XML, checked in text form, and read back. The report
 * factories are first called with Plugin.dll through GenericFactory, and then the typed factories
 * are expected to return the plug-in's classes. ReportDetailFactory maps each report type to its
 * detail class.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using BackofficeInterface;
using Tlog.UserControls;
using TlogStructs.Data;
using TlogStructs.Factory;
using Xunit;

namespace Tests
{
    public class TlogTests
    {
        /// <summary>the plug-in assembly handed to the factories, as the calling program does</summary>
        public static string PluginPath()
        {
            // Plugin.dll is expected beside the test assembly.
            string path = Path.Combine(Path.GetDirectoryName(RedirectorHarness.Exe(typeof(TlogTests))), "Plugin.dll");
            // The instance created here is discarded; only the path is returned.
            GenericFactory<IStationDataConfiguration>.CreateInstance(path);
            return path;
        }

        [Fact]
        public void SerializedTlogKeepsItsRecordKindsInOrder()
        {
            var tlog = new SerializedTlog();
            // Each record is made from a type code and a subtype code, which are compared later as
            // "type/subtype".
            tlog.Records.Add(TlogDataRecordFactory.CreateInstance(10, 1));
            tlog.Records.Add(TlogDataRecordFactory.CreateInstance(20, 3));
            tlog.Records.Add(TlogDataRecordFactory.CreateInstance(30, 2));
            var xml = new StringBuilder();
            // The writer is disposed before xml.ToString is read, so all output is flushed.
            using (var writer = XmlWriter.Create(xml))
            {
                // WriteXml writes its records into an element that is already open.
                writer.WriteStartElement("tlog");
                tlog.WriteXml(writer);
                writer.WriteEndElement();
            }
            // Each record is written as an empty t element with ty and st attributes.
            Assert.Contains("<t ty=\"20\" st=\"3\" />", xml.ToString());

            var read = new SerializedTlog();
            read.ReadXml(XmlReader.Create(new StringReader(xml.ToString())));
            // Reading keeps the written order: 10/1, 20/3, 30/2.
            Assert.Equal(new[] { "10/1", "20/3", "30/2" }, read.Records.Select(r => r.TypeCode + "/" + r.SubTypeCode));

            // A record without its st attribute must fail to read.
            Assert.ThrowsAny<System.Exception>(() => new SerializedTlog().ReadXml(XmlReader.Create(new StringReader("<tlog><t ty='1'/></tlog>"))));
        }

        [Fact]
        public void ReportFactoriesCreateThePluginsObjects()
        {
            string path = PluginPath();
            // Each report interface gets its own GenericFactory call with the path before its
            // typed factory is used.
            GenericFactory<IDayReport>.CreateInstance(path);
            GenericFactory<IShiftReport>.CreateInstance(path);
            GenericFactory<IOperatorReport>.CreateInstance(path);

            IDayReport day = DayReportFactory.CreateInstance(4711, 2, 365);
            Assert.Equal("Plugin.DayReport", day.GetType().FullName);
            // The arguments map in order to StationNo, PosNo and TlogNo; shift and operator
            // numbers follow in the next calls.
            Assert.Equal(new[] { 4711, 2, 365 }, new[] { day.StationNo, day.PosNo, day.TlogNo });
            IShiftReport shift = ShiftReportFactory.CreateInstance(4711, 2, 365, 3);
            Assert.Equal(new[] { 4711, 2, 365, 3 }, new[] { shift.StationNo, shift.PosNo, shift.TlogNo, shift.ShiftNo });
            IOperatorReport op = OperatorReportFactory.CreateInstance(4711, 2, 365, 3, 17);
            Assert.Equal(new[] { 4711, 2, 365, 3, 17 }, new[] { op.StationNo, op.PosNo, op.TlogNo, op.ShiftNo, op.OperatorNo });
            // Each call returns a new instance.
            Assert.NotSame(day, DayReportFactory.CreateInstance(1, 1, 1));

            // The barcode factory is expected to give null for this path.
            Assert.Null(BarcodeFactory.CreateInstance(path));
        }

        [Fact]
        public void ReportDetailFactoryGivesTheDetailOfEachReportType()
        {
            Assert.IsType<DayReportDetail>(ReportDetailFactory.CreateInstance(ReportTypes.Day));
            Assert.IsType<ShiftReportDetail>(ReportDetailFactory.CreateInstance(ReportTypes.Shift));
            Assert.IsType<OperatorReportDetail>(ReportDetailFactory.CreateInstance(ReportTypes.Operator));

            var detail = (OperatorReportDetail)ReportDetailFactory.CreateInstance(ReportTypes.Operator);
            // The record's OperatorId is expected to end up in OperatorNo.
            detail.FromRecord(new TlogDataRecord { Pos = 2, TlogNo = 365, StationNo = 4711, ShiftNo = 3, OperatorId = 17 });
            Assert.Equal(new[] { 2, 365, 4711, 3, 17 }, new[] { detail.Pos, detail.TlogNo, detail.StationNo, detail.ShiftNo, detail.OperatorNo });
            // Setting Key to "ABC" must throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => detail.Key = "ABC");
        }
    }
}
