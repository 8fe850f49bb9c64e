/*
 * Drives SqLiteManager through the life of the cache on a new temporary database file. It creates
 * the file and its schema and opens a connection, then checks which columns exist. It inserts two
 * rows, reads them back by name and as lists, updates one and deletes it. Last, it closes the
 * connection and overwrites the file with text, to show that an unreadable file yields null
 * instead of throwing.
 */
using System;
using System.IO;
using MISADEX.CR.CPL.SqLite;
using MISADEX.CR.CPL.Types.Dtos;
using Xunit;

namespace MISADEX.Tests
{
    /// <summary>
    /// The MechanicalInfo cache the plug-in start-up rests on, through SqLiteManager and the
    /// System.Data.SQLite replacement over libsqlite3.
    /// </summary>
    public class SqLiteCacheTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every run its own file and
        /// parallel runs never share one.
        /// </summary>
        private readonly string db = Path.Combine(Path.GetTempPath(), "misadex-cache-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            File.Delete(db);
        }

        [Fact]
        public void MechanicalInfoRowIsWrittenReadUpdatedAndDeleted()
        {
            SqLiteManager.CreateDatabase(db);
            var conn = SqLiteManager.CreateConnection(db);
            // IsSchemaUpdated reports whether the named column exists on the table: the freshly
            // created schema has DalFileTimestamp and lacks the made-up column.
            Assert.True(SqLiteManager.IsSchemaUpdated("MechanicalInfo", "DalFileTimestamp", conn));
            Assert.False(SqLiteManager.IsSchemaUpdated("MechanicalInfo", "NoSuchColumn", conn));

            SqLiteManager.InsertMechData(conn, new MechInfoDbDto { ModelId = 77, ModelName = "SysA", ModelType = "System", ResourceGroup = "Pack", ModelDate = "2024-01-02", ModelVersion = "1.0", ModelManufacturer = "Acme", DalFileTimestamp = 86400, MechPayload = "{\"speakerinfo\":{}}" });
            // This row sets no ModelId or DalFileTimestamp, and its date and version are empty
            // strings, so inserts must accept defaults and blanks.
            SqLiteManager.InsertMechData(conn, new MechInfoDbDto { ModelName = "BarA", ModelType = "Bar", ResourceGroup = "Pack", ModelDate = "", ModelVersion = "", ModelManufacturer = "Acme", MechPayload = "{}" });

            // The name matches without regard to case; the id is SQLite's, not the DTO's.
            var row = SqLiteManager.ReadMechDataByModelName(conn, "sysa");
            Assert.Equal(1, row.ModelId);
            Assert.Equal("SysA", row.ModelName);
            Assert.Equal(86400, row.DalFileTimestamp);
            Assert.Equal("{\"speakerinfo\":{}}", row.MechPayload);
            // The names come back in alphabetical order, not insertion order: BarA was inserted
            // second but is listed first.
            Assert.Equal(new[] { "BarA", "SysA" }, SqLiteManager.ReadAllModelNames(conn));

            // The update is keyed on the id read back (1), not on the DTO's 77, so the stored
            // timestamp moves from 86400 to 172800.
            row.DalFileTimestamp = 172800;
            SqLiteManager.UpdateMechData(conn, row);
            Assert.Equal(172800, SqLiteManager.ReadMechDataByModelName(conn, "SysA").DalFileTimestamp);

            SqLiteManager.DeleteMechData(conn, row.ModelId);
            // A name with no row gives back a DTO whose ModelId is 0, not null.
            Assert.Equal(0, SqLiteManager.ReadMechDataByModelName(conn, "SysA").ModelId);
            var systems = SqLiteManager.ReadAllSystems(conn);
            Assert.Single(systems);
            // Only BarA remains after the delete, and this list read leaves MechPayload unset even
            // though the row stored "{}".
            Assert.Null(systems[0].MechPayload);
            SqLiteManager.CloseConnection(conn);

            // A file that is no database gives no connection rather than an exception.
            File.WriteAllText(db, "not a database");
            Assert.Null(SqLiteManager.ReadAllModelNamesWithConn(db));
        }
    }
}
