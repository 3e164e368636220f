/*
 * Writes a project with typed detailed info and one point stream, then reopens it and checks that
 * each value comes back with its original type. The info includes nested dictionaries, a UnitsNet
 * length and enum values. It also checks that adding an entry the project already holds throws,
 * and that deleting the project clears the per-test folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANTAVEX.IO.Files.Proj;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Streams;
using UnitsNet;
using UnitsNet.Units;
using Xunit;

namespace LANTAVEX.Tests
{
    public class ProjFileTests : TempFolder
    {
        [Fact]
        public void ProjectFiles()
        {
            var project = ProjFile.Create(ProjectPath, typeof(DateTime));
            project.DetailedInfo["name"] = "Проект";
            // The long, double and enum values are compared with their own types after reopening,
            // so the file must keep types and not only numbers.
            project.DetailedInfo["count"] = 3L;
            project.DetailedInfo["ratio"] = 0.25;
            project.DetailedInfo["unit"] = TestUnits.Sensor;
            project.DetailedInfo["nested"] = new Dictionary<string, object> { ["depth"] = Length.FromMillimeters(12.5), ["deeper"] = new Dictionary<string, object> { ["command"] = TestCommands.Message } };
            project.AddPointStream("points", typeof(float)).Write(1m, 2f);
            project.Close();

            project = ProjFile.Open(ProjectPath, OpenMode.Read);
            Assert.Equal(typeof(DateTime), project.XType);
            Assert.Equal("Проект", project.DetailedInfo["name"]);
            Assert.Equal(3L, project.DetailedInfo["count"]);
            Assert.Equal(0.25, project.DetailedInfo["ratio"]);
            Assert.Equal(TestUnits.Sensor, project.DetailedInfo["unit"]);
            var nested = (Dictionary<string, object>)project.DetailedInfo["nested"];
            Assert.Equal(Length.From(12.5, LengthUnit.Millimeter), nested["depth"]);
            Assert.Equal(TestCommands.Message, ((Dictionary<string, object>)nested["deeper"])["command"]);
            // The point stream named points is stored as points.json.
            Assert.Equal(new[] { "points.json" }, project.EntriesPaths);
            Assert.Equal("1:2", PointStreamTests.ReadAll((IPointStream)project.Entries["points"]));
            Assert.Throws<InvalidOperationException>(() => project.Add(project.Entries["points"]));
            project.Close();

            ProjFile.Open(ProjectPath, OpenMode.ReadWrite).Delete();
            // Delete removes the project and its entries, leaving the folder empty.
            Assert.Empty(Directory.GetFileSystemEntries(Folder));
        }
    }
}
