/*
 * Prepares a per-drive PostgreSQL database for episodes. It ensures a tablespace directory exists
 * under the drive's mount point, on Linux making it reachable and owned by postgres, then connects
 * to the postgres database, drops any database and tablespace with the drive-derived names and
 * creates them again. The database is dropped before the tablespace because PostgreSQL refuses to
 * drop a tablespace that still holds a database. Any error is logged and reported as (false, empty
 * name) rather than thrown.
 */
using System.Data.Common;
using System.Runtime.InteropServices;
using ArchiveEpisodesService.Archive.Configuration;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Serilog;
using ArchiveEpisodesService.Utils;

namespace ArchiveEpisodesService.Services;

public class EpisodesDatabaseCreator : IEpisodesDatabaseCreator
{
    private readonly IConfiguration _configuration;
    private readonly ILogger _logger;
    private readonly IProcessService _processService;

    public EpisodesDatabaseCreator(IConfiguration configuration, IProcessService processService, ILogger logger)
    {
        _configuration = configuration;
        _processService = processService;
        _logger = logger;
    }

    public async Task<(bool IsSuccessfull, string DbName)> TryCreateDbOnDriveAsync(
        ArchiveStorageDriveConfiguration driveConfiguration)
    {
        var archiveDatabaseRelativePath = _configuration.GetValue<string>("EpisodesDbRelativePath");
        var driveId = driveConfiguration.DriveId;
        var mountPoint = driveConfiguration.MountPoint;

        // Tablespace and database names both derive from the drive id with the N format, so the
        // same drive always maps to the same names.
        var tablespaceName = $"tablespace_drive_{driveId:N}";
        // GetFullPath resolves any relative segments in the configured path against the mount
        // point.
        var tablespaceDirectory = Path.GetFullPath(Path.Combine(mountPoint, archiveDatabaseRelativePath));
        // The permission and owner changes run only when the directory is newly created here.
        if (!Directory.Exists(tablespaceDirectory))
        {
            Directory.CreateDirectory(tablespaceDirectory);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Walks up from the tablespace directory and stops before the root, adding execute
                // permission for everyone so each level can be traversed. Example: /mnt/d1/db
                // gives chmod on /mnt/d1/db, /mnt/d1 and /mnt, but not on /.
                for (var di = new DirectoryInfo(tablespaceDirectory); di.Parent != null; di = di.Parent)
                {
                    ChangeDirectoryPermission(di.FullName);
                }

                ChangeDirectoryOwnerToPostgres(tablespaceDirectory);
            }
        }

        var databaseName = $"episodes_db_drive_{driveId:N}";
        var connectionString = _configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
        // The template's {0} placeholder gets the postgres database, since CREATE and DROP
        // DATABASE cannot target the database they are connected to.
        var connectionStringWithDbName = string.Format(connectionString, "postgres");
        // await using disposes the connection on every path, including the catch.
        await using var dbConnection = new NpgsqlConnection(connectionStringWithDbName);
        try
        {
            await dbConnection.OpenAsync();
            // Recreating means any earlier episodes database on this drive is discarded.
            await DeleteDatabaseIfExist(dbConnection, databaseName);
            await CreateTablespaceAsync(dbConnection, tablespaceName, tablespaceDirectory);
            await CreateDatabaseAsync(dbConnection, databaseName, tablespaceName);
            await dbConnection.CloseAsync();
            return (true, databaseName);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Error while trying to create DB on drive {driveId} ({mountPoint})");
            return (false, string.Empty);
        }
    }

    private static async Task CreateDatabaseAsync(NpgsqlConnection dbConnection, string databaseName,
        string tablespaceName)
    {
        var createDatabaseCommand = dbConnection.CreateCommand();
        // The TABLESPACE clause places the new database's files in the drive directory.
        createDatabaseCommand.CommandText = "CREATE DATABASE " + databaseName + " TABLESPACE = " + tablespaceName;
        await createDatabaseCommand.ExecuteNonQueryAsync();
    }

    private static async Task CreateTablespaceAsync(NpgsqlConnection dbConnection, string tablespaceName,
        string tablespaceDirectory)
    {
        // Dropping first lets a rerun for the same drive succeed instead of failing on an existing
        // name.
        await DeleteTablespaceIfExist(dbConnection, tablespaceName);
        var createTablespaceCommand = dbConnection.CreateCommand();
        // Single quotes are doubled so the path stays inside the SQL string literal.
        var escapedTablespaceDirectory = tablespaceDirectory.Replace("'", "''");
        createTablespaceCommand.CommandText =
            $"CREATE TABLESPACE {tablespaceName} LOCATION '{escapedTablespaceDirectory}'";
        await createTablespaceCommand.ExecuteNonQueryAsync();
    }

    private void ChangeDirectoryPermission(string archiveServiceDirectoryPath)
    {
        var arguments = "a+x \"" + archiveServiceDirectoryPath + "\"";
        _logger.Information("Process command chmod " + arguments);
        // Timeout is 2000 ms; the output is only logged and does not affect the result.
        _processService.LaunchProcessSilently("chmod", arguments, 2 * 1000, out var chmodResult);
        _logger.Information("chmod result: " + chmodResult);
    }

    private void ChangeDirectoryOwnerToPostgres(string databaseDirectoryName)
    {
        // -R applies the postgres user and group to the directory and everything under it.
        const string postgresOwner = "-R postgres:postgres";
        var arguments = postgresOwner + " \"" + databaseDirectoryName + "\"";
        _logger.Information("Process command chown " + arguments);
        _processService.LaunchProcessSilently("chown", arguments, 2 * 1000, out var chownResult);
        _logger.Information("chown result: " + chownResult);
    }

    private static async Task DeleteTablespaceIfExist(NpgsqlConnection dbConnection, string tablespaceName)
    {
        var tablespaceExistCheckCommand = dbConnection.CreateCommand();
        tablespaceExistCheckCommand.CommandText =
            "SELECT * FROM pg_tablespace WHERE pg_tablespace.spcname = @tablespaceName";
        tablespaceExistCheckCommand.Parameters.AddWithValue("tablespaceName", tablespaceName);
        // HasRows serves as the existence test; the reader is closed on both branches before
        // another command runs on the same connection.
        var reader = await tablespaceExistCheckCommand.ExecuteReaderAsync();
        if (!reader.HasRows)
        {
            await reader.CloseAsync();
            return;
        }

        await reader.CloseAsync();
        var dropTablespaceCommand = dbConnection.CreateCommand();
        dropTablespaceCommand.CommandText = $"DROP TABLESPACE {tablespaceName}";
        await dropTablespaceCommand.ExecuteNonQueryAsync();
    }

    private static async Task DeleteDatabaseIfExist(NpgsqlConnection dbConnection, string databaseName)
    {
        var databaseExistCheckCommand = dbConnection.CreateCommand();
        databaseExistCheckCommand.CommandText =
            "SELECT * FROM pg_catalog.pg_database WHERE pg_database.datname = @databaseName;";
        databaseExistCheckCommand.Parameters.AddWithValue("databaseName", databaseName);
        var reader = await databaseExistCheckCommand.ExecuteReaderAsync();
        if (!reader.HasRows)
        {
            await reader.CloseAsync();
            return;
        }

        await reader.CloseAsync();
        var dropDatabaseCommand = dbConnection.CreateCommand();
        dropDatabaseCommand.CommandText = "DROP DATABASE " + databaseName;
        await dropDatabaseCommand.ExecuteNonQueryAsync();
    }
}
