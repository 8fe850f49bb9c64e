/*
 * Stores and reads records in a SQLite file holding one table, MechanicalInfo, keyed by an
 * auto-assigned ModelId. Callers open a connection with CreateConnection, check it for null, pass
 * it to the table and row methods, then release it with CloseConnection. CreateDatabase,
 * RecreateDatabase and ReadAllModelNamesWithConn run that whole cycle themselves. The class keeps
 * no state of its own. The table and row methods, except IsSchemaUpdated, swallow exceptions:
 * writes then do nothing visible and reads return null.
 */
using MISADEX.CR.CPL;
using MISADEX.CR.CPL.Types.Dtos;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace MISADEX.CR.CPL.SqLite
{
    public static class SqLiteManager
    {
        public static void CreateDatabase(string dbFullPath)
        {
            var sqliteConn = CreateConnection(dbFullPath);
            if (sqliteConn != null)
            {
                CreateTableMechanicalInfo(sqliteConn);
                CloseConnection(sqliteConn);
            }
        }

        public static void RecreateDatabase(string dbFullPath)
        {
            var sqliteConn = CreateConnection(dbFullPath);
            if (sqliteConn != null)
            {
                // Dropping first discards every stored row, leaving a fresh empty table.
                DropTableMechanicalInfo(sqliteConn);
                CreateTableMechanicalInfo(sqliteConn);
                CloseConnection(sqliteConn);
            }
        }


        public static SQLiteConnection CreateConnection(string dbFullPath)
        {
            // System.Data.SQLite creates the file on Open if it does not exist, so this also
            // serves as the create step for CreateDatabase.
            SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Version=3;New=True;Compress=True;", dbFullPath));

            try
            {
                sqliteConn.Open();
            }
            catch (Exception)
            {
                // An open failure becomes null instead of an exception, which is why every caller
                // here checks the result.
                return null;
            }

            return sqliteConn;
        }

        public static void CloseConnection(SQLiteConnection sqliteConnection)
        {
            // A null or unusable connection is tolerated because any exception here is swallowed.
            try
            {
                sqliteConnection.Close();
                sqliteConnection.Dispose();
                // Clearing the parameter only changes this local copy, so the caller's variable
                // still refers to the disposed connection.
                sqliteConnection = null;
            }
            catch
            {

            }
        }


        public static void CreateTableMechanicalInfo(SQLiteConnection conn)
        {
            try
            {
                // There is no IF NOT EXISTS, so on a database that already has the table the
                // statement fails silently and existing rows survive. ModelId INTEGER PRIMARY KEY
                // aliases SQLite's rowid, so it is assigned automatically.
                string createSQL = "CREATE TABLE MechanicalInfo(ModelId INTEGER PRIMARY KEY, ModelName VARCHAR(255), ModelType VARCHAR(255), ResourceGroup VARCHAR(255), ModelDate VARCHAR(255), ModelVersion VARCHAR(255), ModelManufacturer VARCHAR(255), DalFileTimestamp INTEGER, MechPayload TEXT)";

                var cmd = conn.CreateCommand();
                cmd.CommandText = createSQL;
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }

        public static void DropTableMechanicalInfo(SQLiteConnection conn)
        {
            try
            {
                // Fails when the table is absent, and the swallowed error lets RecreateDatabase
                // run on a brand-new file.
                string dropSQL = "DROP TABLE MechanicalInfo";

                var cmd = conn.CreateCommand();
                cmd.CommandText = dropSQL;
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }


        public static void InsertMechData(SQLiteConnection conn, MechInfoDbDto dto)
        {
            try
            {
                // Passing null for ModelId lets SQLite assign the next rowid. The new id is not
                // returned, so callers find the row again by name.
                string insertSQL = "INSERT INTO MechanicalInfo(ModelId, ModelName, ModelType, ResourceGroup, ModelDate, ModelVersion, ModelManufacturer, DalFileTimestamp, MechPayload) VALUES (null, @ModelName, @ModelType, @ResourceGroup, @ModelDate, @ModelVersion, @ModelManufacturer, @DalFileTimestamp, @MechPayload)";

                var cmd = conn.CreateCommand();
                cmd.CommandText = insertSQL;
                cmd.Parameters.Add("@ModelName", DbType.String).Value = dto.ModelName;
                cmd.Parameters.Add("@ModelType", DbType.String).Value = dto.ModelType;
                cmd.Parameters.Add("@ResourceGroup", DbType.String).Value = dto.ResourceGroup;
                cmd.Parameters.Add("@MechPayload", DbType.String).Value = dto.MechPayload;
                cmd.Parameters.Add("@ModelDate", DbType.String).Value = dto.ModelDate;
                cmd.Parameters.Add("@ModelVersion", DbType.String).Value = dto.ModelVersion;
                cmd.Parameters.Add("@ModelManufacturer", DbType.String).Value = dto.ModelManufacturer;
                cmd.Parameters.Add("@DalFileTimestamp", DbType.Int32).Value = dto.DalFileTimestamp;
                // Errors such as a missing table or closed connection are swallowed, so the caller
                // cannot tell whether the row was written.
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }

        public static void UpdateMechData(SQLiteConnection conn, MechInfoDbDto dto)
        {
            try
            {
                // Every column is overwritten from dto, so unset dto fields replace stored values.
                // A ModelId matching no row changes nothing and raises no error.
                string updateSQL = "UPDATE MechanicalInfo SET ModelName = @ModelName, ModelType = @ModelType, ResourceGroup = @ResourceGroup, ModelDate = @ModelDate, ModelVersion = @ModelVersion, ModelManufacturer = @ModelManufacturer, DalFileTimestamp = @DalFileTimestamp, MechPayload = @MechPayload WHERE ModelId = @ModelId";

                var cmd = conn.CreateCommand();
                cmd.CommandText = updateSQL;
                cmd.Parameters.Add("@ModelId", DbType.Int32).Value = dto.ModelId;
                cmd.Parameters.Add("@ModelName", DbType.String).Value = dto.ModelName;
                cmd.Parameters.Add("@ModelType", DbType.String).Value = dto.ModelType;
                cmd.Parameters.Add("@ResourceGroup", DbType.String).Value = dto.ResourceGroup;
                cmd.Parameters.Add("@MechPayload", DbType.String).Value = dto.MechPayload;
                cmd.Parameters.Add("@ModelDate", DbType.String).Value = dto.ModelDate;
                cmd.Parameters.Add("@ModelVersion", DbType.String).Value = dto.ModelVersion;
                cmd.Parameters.Add("@ModelManufacturer", DbType.String).Value = dto.ModelManufacturer;
                cmd.Parameters.Add("@DalFileTimestamp", DbType.Int32).Value = dto.DalFileTimestamp;
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }

        public static void DeleteMechData(SQLiteConnection conn, int modelId)
        {
            try
            {
                string deleteSQL = "DELETE FROM MechanicalInfo WHERE ModelId = @ModelId";

                var cmd = conn.CreateCommand();
                cmd.CommandText = deleteSQL;
                // An id that does not exist affects zero rows, silently.
                cmd.Parameters.Add("@ModelId", DbType.Int32).Value = modelId;
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }

        public static bool IsSchemaUpdated(string tableName, string columnName, SQLiteConnection conn)
        {
            string quotedTableName = "\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
            SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + quotedTableName + ")", conn);
            SQLiteDataReader rs = cmd.ExecuteReader();
            while (rs.Read())
            {
                Object fieldName = rs.GetValue(1);
                // string.Equals(object) is case-sensitive and ordinal: for the table from
                // CreateTableMechanicalInfo, "DalFileTimestamp" gives true but "dalfiletimestamp"
                // gives false. Nothing is caught here, so a null columnName or a bad connection
                // throws to the caller.
                if (columnName.Equals(fieldName))
                {
                    rs.Close();
                    return true;
                }
            }
            rs.Close();
            return false;
        }



        public static MechInfoDbDto ReadMechDataByModelName(SQLiteConnection conn, string modelName)
        {
            try
            {
                var cmd = conn.CreateCommand();
                // COLLATE NOCASE matches ASCII letters case-insensitively, so "modelA" finds
                // "MODELA".
                cmd.CommandText = $"SELECT ModelId, ModelName, ModelType, ResourceGroup, ModelDate, ModelVersion, ModelManufacturer, DalFileTimestamp, MechPayload FROM MechanicalInfo WHERE ModelName = @ModelName COLLATE NOCASE";
                cmd.Parameters.Add("@ModelName", DbType.String).Value = modelName;
                var reader = cmd.ExecuteReader();
                // With no match the loop never runs and an empty dto (ModelId 0, null strings) is
                // returned; null means an exception occurred. If several rows match, each
                // overwrites the previous one, so the last row read wins.
                var result = new MechInfoDbDto();
                while (reader.Read())
                {
                    result.ModelId = reader.GetInt32(0);
                    result.ModelName = reader.GetString(1);
                    result.ModelType = reader.GetString(2);
                    result.ResourceGroup = reader.GetString(3);
                    result.ModelDate = reader.GetString(4);
                    result.ModelVersion = reader.GetString(5);
                    result.ModelManufacturer = reader.GetString(6);
                    result.DalFileTimestamp = reader.GetInt32(7);
                    result.MechPayload = reader.GetString(8);
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        public static List<string> ReadAllModelNames(SQLiteConnection conn)
        {
            try
            {
                var cmd = conn.CreateCommand();
                // Default BINARY ordering puts uppercase before lowercase, for example "Zeta"
                // before "alpha". An empty table gives an empty list, while null signals an error.
                cmd.CommandText = $"SELECT ModelName FROM MechanicalInfo ORDER BY ModelName";
                var reader = cmd.ExecuteReader();
                var result = new List<string>();

                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }

                return result;
            }
            catch
            {
                return null;
            }
        }


        public static List<MechInfoDbDto> ReadAllSystems(SQLiteConnection conn)
        {
            try
            {
               
                var cmd = conn.CreateCommand();
                // MechPayload is left out of the query, so every returned dto has MechPayload
                // null; ReadMechDataByModelName fetches it.
                cmd.CommandText = $"SELECT ModelId, ModelName, ModelType, ResourceGroup, ModelDate, ModelVersion, ModelManufacturer, DalFileTimestamp FROM MechanicalInfo ORDER BY ModelName";
                var reader = cmd.ExecuteReader();
                var result = new List<MechInfoDbDto>();

                while (reader.Read())
                {
                    MechInfoDbDto item = new MechInfoDbDto();
                    item.ModelId = reader.GetInt32(0);
                    item.ModelName = reader.GetString(1);
                    item.ModelType = reader.GetString(2);
                    item.ResourceGroup = reader.GetString(3);
                    item.ModelDate = reader.GetString(4);
                    item.ModelVersion = reader.GetString(5);
                    item.ModelManufacturer = reader.GetString(6);
                    item.DalFileTimestamp = reader.GetInt32(7);
                    result.Add(item);
                }

                return result;
            }
            catch
            {
                return null;
            }
        }


        public static List<string> ReadAllModelNamesWithConn(string dbFullPath)
        {
            try
            {
                // Opens and closes its own connection, and null covers both an unopenable file and
                // a failed read.
                var conn = CreateConnection(dbFullPath);
                if (conn != null)
                {
                    var result = ReadAllModelNames(conn);
                    CloseConnection(conn);
                    return result;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static int DateTimeToUnixTime(DateTime dt)
        {
            // Converts to UTC first, treating Local and Unspecified kinds as local time, then
            // counts seconds since 1970-01-01 and truncates toward zero. For example, 1970-01-01
            // 00:01:30.9 UTC gives 90.9 seconds, returned as 90.
            return (Int32)(dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }
    }
}
