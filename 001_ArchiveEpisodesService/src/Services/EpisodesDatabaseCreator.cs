/*
 * Sets up a per-drive PostgreSQL database. It creates a directory on the drive, a tablespace
 * located there and a database, then connects to that database to create the episodes table inside
 * the tablespace. One fresh GUID names both the tablespace and the database. Every step runs
 * inside one try, so any exception yields false with its message instead of being thrown, and
 * objects created before the failure are left in place.
 */
using System;
using System.IO;
using Npgsql;
using ArchiveEpisodesService.Archive.Configuration;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public class EpisodesDatabaseCreator : IEpisodesDatabaseCreator
    {
        public async Task<(bool, string)> TryCreateDbOnDriveAsync(ArchiveStorageDriveConfiguration driveConfiguration)
        {
            Guid uuid = Guid.NewGuid();
            string storageDrivePath = Path.GetPathRoot(driveConfiguration.ArchiveDirectory);
            // Example: for ArchiveDirectory "/mnt/drive1/archive" the root is "/" and the file
            // name is "archive", giving "/archive/" plus TablespacesDirectoryName, so the middle
            // directories are dropped; a trailing separator makes the file name empty.
            string tablespaceDirectory = Path.Join(storageDrivePath, Path.GetFileName(driveConfiguration.ArchiveDirectory), Constants.TablespacesDirectoryName);
            string tablespaceName = $"{Constants.TablespacePrefix}_{uuid}";

            string databaseName = $"{Constants.DatabasePrefix}_{uuid}";

            try
            {
                // tablespaceDirectory is already rooted whenever the root is not empty, so
                // Path.Combine returns it unchanged.
                string fullFileDirectory = Path.Combine(storageDrivePath, tablespaceDirectory);

                // PostgreSQL requires the tablespace location to exist before CREATE TABLESPACE;
                // CreateDirectory does nothing if the directory already exists.
                Directory.CreateDirectory(fullFileDirectory);

                await using NpgsqlConnection dbConnection = new NpgsqlConnection(
                    new NpgsqlConnectionStringBuilder(Constants.AdminConnectionString)
                    {
                        Host = driveConfiguration.DatabaseHost,
                        Port = driveConfiguration.DatabasePort
                    }.ConnectionString);

                await dbConnection.OpenAsync();

                await CreateTablespaceIfNotExistAsync(dbConnection, tablespaceName, tablespaceDirectory);

                await CreateDatabaseAsync(dbConnection, databaseName);

                await dbConnection.CloseAsync();

                // A PostgreSQL connection is bound to one database, so a second connection to the
                // new database is needed to create the table there.
                await using NpgsqlConnection dedicatedDbConnection = new NpgsqlConnection(
                    new NpgsqlConnectionStringBuilder(Constants.AdminConnectionString)
                    {
                        Host = driveConfiguration.DatabaseHost,
                        Port = driveConfiguration.DatabasePort,
                        Database = databaseName
                    }.ConnectionString);

                await dedicatedDbConnection.OpenAsync();

                await InitializeTableStructure(dedicatedDbConnection, tablespaceName);

                await dedicatedDbConnection.CloseAsync();

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        private async Task CreateTablespaceIfNotExistAsync(NpgsqlConnection dbConnection, string tablespaceName, string tablespaceDirectory)
        {
            NpgsqlCommand checkTablespace = new NpgsqlCommand("SELECT 1 FROM pg_catalog.pg_tablespace WHERE spcname = @tablespaceName", dbConnection);
            checkTablespace.Parameters.AddWithValue("tablespaceName", tablespaceName);
            // ExecuteScalarAsync yields null when the catalog query returns no row, which means
            // the tablespace does not exist yet.
            if (await checkTablespace.ExecuteScalarAsync() == null)
            {
                // The name and location in CREATE TABLESPACE cannot be bound as parameters, so the
                // name is double-quoted and single quotes in the path are doubled for the SQL
                // literal.
                NpgsqlCommand tablespaceCommand = new NpgsqlCommand($"CREATE TABLESPACE \"{tablespaceName}\" LOCATION '{tablespaceDirectory.Replace("'", "''")}';", dbConnection);
                await tablespaceCommand.ExecuteNonQueryAsync();
            }
        }

        private async Task CreateDatabaseAsync(NpgsqlConnection dbConnection, string databaseName)
        {
            NpgsqlCommand createDatabaseCmd = new NpgsqlCommand($"CREATE DATABASE \"{databaseName}\";", dbConnection);
            await createDatabaseCmd.ExecuteNonQueryAsync();
        }

        private async Task InitializeTableStructure(NpgsqlConnection dbConnection, string tablespaceName)
        {
            // to_regclass returns NULL instead of raising an error when the table does not exist.
            NpgsqlCommand checkIfTableExistCommand = new NpgsqlCommand($"SELECT to_regclass('{Constants.EpisodesTableName}')", dbConnection);
            NpgsqlDataReader tableNameResult = await checkIfTableExistCommand.ExecuteReaderAsync();
            await tableNameResult.ReadAsync();
            string tableName = tableNameResult.IsDBNull(0) ? null : tableNameResult.GetString(0);
            // The reader is disposed before the next command runs because Npgsql allows only one
            // open reader per connection.
            await tableNameResult.DisposeAsync();

            if (string.IsNullOrEmpty(tableName))
            {
                // Runs only when the table is missing, and the extension is created without IF NOT
                // EXISTS.
                NpgsqlCommand createExtensionCommand = new NpgsqlCommand("CREATE EXTENSION \"uuid-ossp\";", dbConnection);
                await createExtensionCommand.ExecuteNonQueryAsync();

                string initScriptText = await InitStorage.ReadScriptFile();

                var databaseExtensionRegex = new Regex(Constants.EpisodesTableRegex, RegexOptions.Multiline);

                var match = databaseExtensionRegex.Match(initScriptText);

                // The text captured by the regex's "tablespace" group is replaced everywhere in
                // the script with a clause naming the new tablespace. If the pattern does not
                // match, the group value is empty and Replace throws, which the caller reports as
                // a failure.
                string createTableScript = initScriptText.Replace(match.Groups["tablespace"].Value, $"TABLESPACE \"{tablespaceName}\"");

                NpgsqlCommand createTableCommand = new NpgsqlCommand(createTableScript, dbConnection);
                await createTableCommand.ExecuteNonQueryAsync();
            }
        }
    }
}
