using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace Revit2019.Tests
{
    public class ExportTests
    {
        [Fact]
        public void RibbonButton_ExportsActive3DViewToZip()
        {
            // Drops the Color of the first line of the model's fifth element in the copied model,
            // so the export meets a line without a colour; the grey style checked below depends on
            // it.
            string folder = Revit.CopyModels(model => ((JObject)model["Elements"][4]["Lines"][0]).Remove("Color"));
            string output = Path.Combine(folder, "out");
            // A folder of the user's named like the zip stays as it is.
            Directory.CreateDirectory(Path.Combine(output, "model"));
            File.WriteAllText(Path.Combine(output, "model", "keep.txt"), "");
            // The form callback points the export at out, which already holds the user's model
            // folder; the zip is then expected at out/model.zip.
            Revit.PressExportButton(Revit.Open(folder), form => form.FilePath = output, out Result result);

            Assert.Equal(Result.Succeeded, result);
            // The folder and its file survive, so writing model.zip beside them must not clear or
            // replace that folder.
            Assert.True(File.Exists(Path.Combine(output, "model", "keep.txt")));
            Package package = new Package(Path.Combine(output, "model.zip"));
            // Every .json entry must parse, and any parse error throws and fails the test.
            foreach (string name in package.Entries.Keys.Where(n => n.EndsWith(".json")))
            {
                // A strict reader, which refuses a comma before a closing bracket.
                new JavaScriptSerializer().DeserializeObject(System.Text.Encoding.UTF8.GetString(package.Entries[name]));
            }
            // Names are matched exactly, so planview/ must be present as a folder entry with its
            // trailing slash.
            foreach (string name in new[] { "projectinfo.json", "revitstructure.json", "planview/", "model/element_1.json", "model/property_1.json",
                "model/geometry_1.json", "model/style.json", "model/instance.json", "model/spaceinfo.json", "model/roominfo.json" })
            {
                Assert.Contains(name, package.Entries.Keys);
            }
            // The texture is stored under model/textures with the same bytes as the copied
            // tex.png.
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "tex.png")), package.Entries["model/textures/tex.png"]);
            JToken project = package.Json("projectinfo.json");
            Assert.Equal("测试工程", (string)project["Name"]);
            Assert.Equal("T-01", (string)project["Code"]);
            Assert.Equal("METERS", (string)project["Unit"]);
            Assert.Equal(new[] { "A", "B" }, project["Axiss"].Select(a => (string)a["Name"]));
            JToken tree = package.Json("revitstructure.json");
            Assert.Equal("model", (string)tree["Name"]);
            Assert.Equal(new[] { "墙", "基本墙", "墙1", "墙1" }, new[] { tree["Children"][0], tree["Children"][0]["Children"][0],
                tree["Children"][0]["Children"][0]["Children"][0], tree["Children"][0]["Children"][0]["Children"][0]["Children"][0] }.Select(t => (string)t["Name"]));

            JObject wall = package.Element(101);
            Assert.Equal("wall-101", (string)wall["GlobalId"]);
            Assert.Equal("一层", (string)wall["LevelName"]);
            JObject wallStyle = package.Records("style.json").Single(s => (int)s["Id"] == 31);
            Assert.Equal("tex.png", (string)wallStyle["TextureImage"]);
            // The wall's style carries the bitmap's scale and offset, and its rotation is compared
            // to six decimal places.
            Assert.Equal(new[] { 3.0, 4.0, 0.5 }, new[] { (double)wallStyle["ScaleU"], (double)wallStyle["ScaleV"], (double)wallStyle["OffsetU"] });
            Assert.Equal(Math.PI / 2, (double)wallStyle["RotationAngle"], 6);
            // A line without a colour takes grey.
            JObject lineStyle = package.Records("style.json").Single(s => (string)s["Name"] == "Line_MaterialNode_128_128_128_0_1000");
            // Colour channels are written as fractions of 255, so 128 gives about 0.501961.
            Assert.Equal(128 / 255.0, (double)lineStyle["Color"][0], 6);
            JObject wallGeometry = package.Geometries(101).Single();
            // A geometry names its material by the style's Name, not its Id.
            Assert.Equal(wallStyle["Name"], wallGeometry["MaterialId"]);
            // Four triangles over six points, (0,1,2), (0,2,3), (3,2,4) and (3,4,5), which share
            // their common corners instead of repeating them.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 3, 2, 4, 3, 4, 5 }, wallGeometry["Indices"].Select(i => (int)i));

            JObject wallProperties = package.Records("property_1.json").Single(p => (int)p["ElementId"] == 101);
            Assert.Equal(new[] { "Revit", "尺寸标注", "标识数据", "默认属性" }, wallProperties["ParameterGroups"].Select(g => (string)g["Name"]));
            Assert.Equal(new[] { "墙", "基本墙", "墙1" }, wallProperties["ParameterGroups"][0]["Parameters"].Select(p => (string)p["Value"]));
            // 3.048 equals 10 × 0.3048, so the length appears in metres, the unit named in
            // projectinfo.json.
            Assert.Equal("3.048", (string)wallProperties["ParameterGroups"][1]["Parameters"][0]["Value"]);
            Assert.Equal("7", (string)wallProperties["ParameterGroups"][3]["Parameters"][0]["Value"]);
            // With default settings the space and room entries exist but hold no records.
            Assert.Empty(package.Records("spaceinfo.json"));
            Assert.Empty(package.Records("roominfo.json"));
        }

        [Fact]
        public void RibbonButton_WithSpacesTicked_WritesTheSpaceAndTheRoom()
        {
            string folder = Revit.CopyModels();
            Revit.PressExportButton(Revit.Open(folder), form => form.IsExportSpace = true, out Result result);
            Assert.Equal(Result.Succeeded, result);

            Package package = new Package(Path.Combine(folder, "model.zip"));
            JObject space = Assert.Single(package.Records("spaceinfo.json"));
            JObject room = Assert.Single(package.Records("roominfo.json"));
            Assert.Equal(new[] { "S1", "一层", "办公室", "一层" }, new[] { space["SpaceName"], space["LevelName"], room["RoomName"], room["LevelName"] }.Select(v => (string)v));
            foreach (JObject box in new[] { space, room })
            {
                // A box: 12 triangles, its 8 corners stored once.
                Assert.Equal(24, box["Positions"].Count());
                Assert.Equal(36, box["Indices"].Count());
                Assert.Equal(Enumerable.Range(0, 8), box["Indices"].Select(i => (int)i).Distinct().OrderBy(i => i));
            }
            // Every third value, starting at the first, is an x coordinate: the space box spans x
            // from 10 to 15 and the room box from 0 to 5.
            Assert.Equal(new double[] { 10, 15 }, space["Positions"].Where((v, i) => i % 3 == 0).Select(v => (double)v).Distinct().OrderBy(v => v));
            Assert.Equal(new double[] { 0, 5 }, room["Positions"].Where((v, i) => i % 3 == 0).Select(v => (double)v).Distinct().OrderBy(v => v));
            // Each lists the GlobalIds of its elements in order, and the wall appears in both.
            Assert.Equal(new[] { "wall-101", "desk-103" }, space["Elements"].Select(e => (string)e));
            Assert.Equal(new[] { "wall-101", "desk-102" }, room["Elements"].Select(e => (string)e));
            Assert.Equal("尺寸标注 面积 25", string.Join(" ", space["ParameterGroups"][0]["Name"], space["ParameterGroups"][0]["Parameters"][0]["Name"], space["ParameterGroups"][0]["Parameters"][0]["Value"]));
            Assert.Equal("标识数据 编号 R1", string.Join(" ", room["ParameterGroups"][0]["Name"], room["ParameterGroups"][0]["Parameters"][0]["Name"], room["ParameterGroups"][0]["Parameters"][0]["Value"]));
        }
    
        [Fact]
        public void RibbonButton_OutsideA3DViewOrCancelled_FailsAndWritesNothing()
        {
            // Sets the model's active view to 2, so the button is pressed outside a 3D view.
            string folder = Revit.CopyModels(model => model["ActiveView"] = 2);
            string printed = Revit.PressExportButton(Revit.Open(folder), form => { }, out Result result);
            Assert.Equal(Result.Failed, result);
            Assert.Contains("请在三维视图下导出工程！", printed);
            // Only the three entries copied in remain, so nothing was written on failure.
            Assert.Equal(3, Directory.GetFileSystemEntries(folder).Length);

            folder = Revit.CopyModels();
            // A null form callback is the second failing case: the same Result, and again nothing
            // written.
            Revit.PressExportButton(Revit.Open(folder), null, out result);
            Assert.Equal(Result.Failed, result);
            Assert.Equal(3, Directory.GetFileSystemEntries(folder).Length);
        }

        [Fact]
        public void SharedFamilyInstances_OffRepeatTheGeometry()
        {
            // With sharing off, the instance file is empty, 102 and 103 each carry their own
            // geometry, and 103 references no symbol.
            Package package = Revit.Export(Revit.CopyModels(), settings => settings.IsSharedFamilyInstance = false);
            Assert.Empty(package.Records("instance.json"));
            Assert.Single(package.Geometries(102));
            Assert.Single(package.Geometries(103));
            Assert.Empty(package.Element(103)["Symbols"]);
        }

        [Fact]
        public void TypeProperties_OnAddTheTypeRecord()
        {
            Package package = Revit.Export(Revit.CopyModels(), settings => settings.IsExportTypeProperty = true);
            // The record for type 41 appears beside the wall's, and the wall points to it through
            // ElementTypeId.
            JObject type = package.Records("property_1.json").Single(p => (bool)p["IsElementType"] && (int)p["ElementId"] == 41);
            Assert.Equal("厚度", (string)type["ParameterGroups"][0]["Parameters"][0]["Name"]);
            Assert.Equal(41, (int)package.Records("property_1.json").Single(p => (int)p["ElementId"] == 101)["ElementTypeId"]);
        }

        [Fact]
        public void SharedCoordinates_OnPutTheProjectPositionIntoTransforms()
        {
            Package package = Revit.Export(Revit.CopyModels(), settings => settings.IsSharedCoordinate = true);
            // Sixteen values column by column, with the translation at 12 to 14. Here x maps to
            // (0,1,0) and y to (-1,0,0), a quarter turn about z, followed by a shift of (10, 20,
            // 1); the default export keeps the identity instead.
            Assert.Equal(new double[] { 0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 10, 20, 1, 1 }, package.Geometries(101).Single()["Transform"].Select(v => (double)v));
            Assert.Equal(new double[] { 8, 22, 1 }, package.Geometries(102).Single()["Transform"].Skip(12).Take(3).Select(v => (double)v));
        }
    }

    /// <summary>
    /// One export of the test model with the default settings, shared by the rules below.
    /// </summary>
    public class DefaultExport
    {
        /// <summary>
        /// The initializer runs the export when xUnit creates the fixture, once for the class; if
        /// it throws, every test in the class fails.
        /// </summary>
        internal Package Package { get; } = Revit.Export(Revit.CopyModels());
    }

    public class ExportRuleTests : IClassFixture<DefaultExport>
    {
        /// <summary>
        /// Shared by every test of the class, so a test must only read it.
        /// </summary>
        private readonly Package _package;

        public ExportRuleTests(DefaultExport export)
        {
            _package = export.Package;
        }

        [Fact]
        public void LinkedElementWithDuplicateId_GetsNewIdAndGlobalIdAndIsCounted()
        {
            // The linked element whose id clashes is renumbered to 10000000 and given a fresh
            // Guid, while wall 101 keeps its GlobalId.
            JObject column = _package.Element(10000000);
            Assert.Equal("柱1", (string)column["Name"]);
            Assert.True(Guid.TryParse((string)column["GlobalId"], out Guid _));
            Assert.Equal("wall-101", (string)_package.Element(101)["GlobalId"]);
            // Value 13 is the y of the translation, so the linked element sits 100 along y.
            Assert.Equal(100, (double)_package.Geometries(10000000).Single()["Transform"][13]);
            Assert.Contains("一共有1个构件ID相同", _package.Printed);
        }

        [Fact]
        public void SharedFamilyInstances_OnReferenceOneFamily()
        {
            JObject family = Assert.Single(_package.Records("instance.json"));
            // The family lists the ids of 102's geometries in the same order, 103 has no geometry
            // of its own, and 103's only symbol names the family by its GlobalId.
            Assert.Equal(_package.Geometries(102).Select(g => (int)g["Id"]), family["GeometryIds"].Select(i => (int)i));
            Assert.Empty(_package.Geometries(103));
            JToken symbol = Assert.Single(_package.Element(103)["Symbols"]);
            Assert.Equal((string)family["GlobalId"], (string)symbol["Name"]);
            // The last four values place 103 at translation (12, 2, 0), followed by the closing 1.
            Assert.Equal(new double[] { 12, 2, 0, 1 }, symbol["Transform"].Skip(12).Select(v => (double)v));
        }

        [Fact]
        public void DefaultSettings_LeaveOutTypePropertiesAndProjectPosition()
        {
            Assert.DoesNotContain(_package.Records("property_1.json"), p => (bool)p["IsElementType"]);
            Assert.Equal(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }, _package.Geometries(101).Single()["Transform"].Select(v => (double)v));
        }

        [Fact]
        public void ElementWithoutLevel_TakesTheLevelItsCustomLevelParameterNames()
        {
            Assert.Equal("二层", (string)_package.Element(104)["LevelName"]);
        }

        [Fact]
        public void ElementTypes_ComeFromTheCategoryMappingElseIfcMemberType()
        {
            Assert.Equal(new[] { "IfcWallType", "IfcFurnitureType", "IfcMemberType", "IfcColumnType" },
                new[] { 101, 102, 105, 10000000 }.Select(id => (string)_package.Element(id)["ElemType"]));
        }

        [Fact]
        public void Levels_SortedWithElevationsInTheDisplayUnit()
        {
            JToken levels = _package.Json("projectinfo.json")["Levels"];
            Assert.Equal(new[] { "一层", "二层" }, levels.Select(l => (string)l["LevelName"]));
            // 3.6576 is 12 × 0.3048, and rounding to six places absorbs floating error from the
            // conversion.
            Assert.Equal(new[] { 0, 3.6576 }, levels.Select(l => Math.Round((double)l["Elevation"], 6)));
        }

        [Fact]
        public void Normals_AveragedPerPoint()
        {
            // Six points with three values each. The values fit the first two triangles facing −y
            // and the last two facing +z, with each point averaging the normals of the triangles
            // that use it, without renormalising. Point 2, in triangles one to three, gets (0,
            // −2/3, 1/3), and point 3, in triangles two to four, gets (0, −1/3, 2/3). The doubles
            // are compared exactly, so the export must write them rounded to six places.
            Assert.Equal(new[] { 0, -1, 0, 0, -1, 0, 0, -0.666667, 0.333333, 0, -0.333333, 0.666667, 0, 0, 1, 0, 0, 1 },
                _package.Geometries(101).Single()["Normals"].Select(v => (double)v));
        }
    }
}
