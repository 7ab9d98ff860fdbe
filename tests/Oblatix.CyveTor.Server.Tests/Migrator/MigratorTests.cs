/*
 * Tests the migrator and its console output. They cover rows built from source DTOs, gzip
 * serialization of entity values, the mapping of legacy change types, ConsoleWriter's JSON and
 * open-line behaviour, and the legacy environment conversion. ConsoleWriter keeps static state, so
 * the constructor points its Output at a recorder that fills _lines. Dispose then closes any open
 * line and restores each static setting. xUnit builds a new instance per test, so this setup and
 * teardown wrap every test.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CyveTor.Server.Migrator;
using CyveTor.Server.Migrator.Infrastructure.ConsoleLogging;
using CyveTor.Server.Migrator.Migration.Source.Dto;
using CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates;
using CyveTor.Server.Migrator.Migration.Target;
using CyveTor.Server.Migrator.Migration.Target.Tables;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.SystemInformation;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Migrator
{
    // One class, so the tests that set ConsoleWriter's static state never run side by side.
    public class MigratorTests : IDisposable
    {
        /// <summary>
        /// Holds every entry written through ConsoleWriter during one test, in call order, with its
        /// entry type and line ending, so assertions can compare the exact sequence.
        /// </summary>
        private readonly List<(ConsoleWriterEntryType Type, string Entry, ConsoleLineEnding Ending)> _lines = new();

        public MigratorTests() => ConsoleWriter.Output = new RecordingOutput(_lines);

        public void Dispose()
        {
            // Closes a line a test may have left open with PreferContinue while the recorder is
            // still attached, so the restored output does not start mid-line.
            ConsoleWriter.EndLine();
            ConsoleWriter.Output = new ConsoleWriterOutput();
            ConsoleWriter.UseSerializableOutput = false;
            ConsoleWriter.UseNewLineInsteadPreferContinue = false;
            ConsoleWriter.Serializer = null;
        }

        [Fact]
        public void Document_row_content_is_camel_cased_json_without_nulls()
        {
            // The row's first three values are the document type, the user id as text and the
            // "Windows/" prefix joined to UserKey. The content column at index 7 holds only
            // "username" because the null properties are dropped and names are camel-cased.
            var row = new SourceUserDto { UserId = 3, UserKey = "S-1", Username = "jane" }.CreateDbRow();

            Assert.Equal(new object[] { "User", "3", "Windows/S-1" }, row.Values.Take(3));
            Assert.Equal("{\"username\":\"jane\"}", row.Values[7]);
        }

        [Fact]
        public void CategoryGroup_id_is_type_and_base32_hash_of_upper_cased_key()
        {
            // Index 1 is the row id: the timeline type, a slash, then a Base32 hash of the display
            // key.
            var row = new SourceServerFolderGroupDto { ServerFolderId = 2, TimelineType = "CyveTor/Tags", DisplayKey = "Projects" }.CreateDbRow();

            // SHA-1 of "PROJECTS" in RFC 4648 Base32.
            Assert.Equal("CyveTor/Tags/C5BPLVKTZFEG6ADGE2GJFWOYE3FEFQXM", row.Values[1]);
        }

        [Fact]
        public void ValueSerializer_output_gunzips_to_the_json_and_empty_values_give_null()
        {
            // Serialize returns gzip-compressed UTF-8 JSON, so a GZipStream reader gets back the
            // plain object text.
            var bytes = ValueSerializer.Serialize(new EntityValues { ["name"] = "Projects" });

            using (var reader = new StreamReader(new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)))
                Assert.Equal("{\"name\":\"Projects\"}", reader.ReadToEnd());
            // An empty value set gives null rather than the compressed bytes of "{}".
            Assert.Null(ValueSerializer.Serialize(new EntityValues()));
        }

        [Fact]
        public void Legacy_changes_become_create_update_and_delete()
        {
            // Maps entity id to the last Change produced for it; CreateChange reads this to tell a
            // first appearance from a later one.
            var last = new Dictionary<int, Change>();
            var id = RandomSequence.CreateNew();
            // Each call advances the sequence, so every converted change gets a fresh id.
            Change Convert(LegacyChangeType type) => new SourceChangeDto { ChangeType = type, EntityType = LegacyEntityType.Group,
                EntityId = 5, GroupState = new GroupEntityState { Key = "a" } }.CreateChange(last, id = id.Next());

            // A removal of entity 5 before any earlier change for it converts to nothing.
            Assert.Null(Convert(LegacyChangeType.Removed));
            // Storing each result under key 5 makes the next conversion see the entity as
            // existing: New gives Create, then Modified gives Update and Removed gives Delete.
            var created = last[5] = Convert(LegacyChangeType.New);
            var updated = last[5] = Convert(LegacyChangeType.Modified);
            var deleted = Convert(LegacyChangeType.Removed);

            Assert.Equal(new[] { ChangeType.Create, ChangeType.Update, ChangeType.Delete }, new[] { created.ChangeType, updated.ChangeType, deleted.ChangeType });
            Assert.Equal("group", deleted.EntityType);
            Assert.Equal("a", updated.Values["key"]);
            // The delete keeps no values even though the source still carried a GroupState.
            Assert.True(deleted.Values.IsEmpty);
        }

        [Fact]
        public void Unknown_change_type_throws_with_the_source_states()
        {
            // 99 is not a defined legacy change type, which forces the failure path.
            var change = new SourceChangeDto { ChangeId = 9, ChangeType = (LegacyChangeType)99, EntityType = LegacyEntityType.Folder,
                FolderState = new FolderEntityState { Name = "Projects" } };

            var ex = Assert.Throws<InvalidOperationException>(() => change.CreateChange(new Dictionary<int, Change>(), RandomSequence.CreateNew()));

            // The outer message names the change id and serializes the source states; the inner
            // exception carries the type error.
            Assert.Contains("ChangeId: 9", ex.Message);
            Assert.Contains("Folder: {\"name\":\"Projects\"", ex.Message);
            Assert.Contains("Invalid change type: 99", ex.InnerException.Message);
        }

        [Fact]
        public void Error_in_json_mode_prints_a_type_and_message_line()
        {
            ConsoleWriter.UseSerializableOutput = true;
            ConsoleWriter.Serializer = "JSON";

            // In serializable mode the Info line is not written, and the handled error is skipped
            // too. Only the plain Error comes out, as a JSON line with type 0, recorded with entry
            // type Info and an End ending.
            ConsoleWriter.Info("not shown");
            ConsoleWriter.Error("failed");
            ConsoleWriter.Error("handled", isHandledWithSerialization: true);

            Assert.Equal(new[] { (ConsoleWriterEntryType.Info, "{\"type\":0,\"message\":\"failed\"}", ConsoleLineEnding.End) }, _lines);
        }

        [Fact]
        public void PreferContinue_leaves_the_line_open_until_one_EndLine()
        {
            // PreferContinue writes the entry with a Continue ending. The first EndLine closes it
            // with an empty End entry; the second finds no open line and writes nothing.
            ConsoleWriter.Info("working", ConsoleLineEnding.PreferContinue);
            ConsoleWriter.EndLine();
            ConsoleWriter.EndLine();

            Assert.Equal(new[] { ("working", ConsoleLineEnding.Continue), ("", ConsoleLineEnding.End) }, _lines.Select(l => (l.Entry, l.Ending)));
        }

        [Fact]
        public void CreateFromLegacy_joins_versions()
        {
            dynamic legacy = new ExpandoObject();
            legacy.operatingSystem = "Windows";
            legacy.operatingSystemVersion = "10.0";
            legacy.dotNetVersion = "5.0";
            legacy.applicationName = "client";
            legacy.databaseId = "env-1";

            SystemEnvironment environment = SystemEnvironment.CreateFromLegacy(legacy);

            // Each versioned entry is joined as "name;version". The legacy object has no .NET
            // name, so the dotNet value starts with a bare ";".
            Assert.Equal("Windows;10.0", environment["operatingSystem"]);
            Assert.Equal(";5.0", environment["dotNet"]);
            Assert.Equal("client", environment.Application);
            Assert.Equal("env-1", environment.EnvironmentId);
        }

        [Fact]
        public void Example_prints_the_rows_as_json_lines()
        {
            // Run writes each migrated row through ConsoleWriter as one JSON line with "table" and
            // "row" keys, which the recorder captures.
            MigrationExample.Run();

            var rows = _lines.Select(l => JObject.Parse(l.Entry)).ToArray();
            Assert.Equal(new[] { "User", "Team", "Timeline", "TimelineEnvironment", "TimelineHistory", "ChangeLog" },
                rows.Where(r => (string)r["table"] == "Document").Select(r => (string)r["row"]["documentType"]));
            // Index 5 is the ChangeLog document only because the six Document rows come first; its
            // content column holds the changelog JSON as a string.
            var changeLog = JObject.Parse((string)rows[5]["row"]["content"]);
            Assert.Equal(2, (long)changeLog["sequence"]);
            Assert.Equal(2, rows.Count(r => (string)r["table"] == "ChangeLogContent_changelog-1"));
            Assert.Equal("Registry", (string)rows.Last()["table"]);
        }

        /// <summary>
        /// Replaces the console output: each write is appended to the test's shared list instead of
        /// being printed.
        /// </summary>
        private class RecordingOutput : IConsoleWriterOutput
        {
            private readonly List<(ConsoleWriterEntryType, string, ConsoleLineEnding)> _lines;

            public RecordingOutput(List<(ConsoleWriterEntryType, string, ConsoleLineEnding)> lines) => _lines = lines;

            public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding) => _lines.Add((entryType, entry, lineEnding));
        }
    }
}
