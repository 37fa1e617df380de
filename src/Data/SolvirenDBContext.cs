/*
 * Entity Framework context over an encrypted SQLite file holding users, audit entries and sign-in
 * history. On configuration it builds a connection keyed with the configured password, first
 * renaming an old database file in the application data folder if needed, and tests whether the
 * connection opens. When opening fails because the key does not fit, it opens the file with the
 * old password from app settings and rekeys it to the new one. A caller may instead supply a ready
 * connection, which skips building one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using NLog.Extensions.Logging;
using System;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Configuration;
using System.IO;
using System.Configuration;

namespace Solviren.App.Desktop.Data
{
    public class SolvirenDBContext : DbContext
    {        
        private readonly string _dbFile;
        private readonly string _password;        
        private SqliteConnection? connection;
        private SqliteConnection? oldConnection;
        private readonly ILogger _logger;
        private readonly ServiceProvider _serviceProvider;

        public DbSet<UserEntity> User { get; set; }
        public DbSet<AuditEntity> Audit { get; set; }
        public DbSet<AuthHistoryEntity> AuthHistory { get; set; }

        /// <summary>
        /// Field initializers read both app-setting passwords before any constructor body runs; a
        /// missing key leaves the field null.
        /// </summary>
        private readonly string? _oldPcode = ConfigurationManager.AppSettings["oldPassword"];

        private readonly string? _newPcode = ConfigurationManager.AppSettings["DBPassword"];

        public SolvirenDBContext()
        {
        }

        /// <summary>
        /// Building a standalone service provider here gives the context its own NLog-backed logger
        /// at Information level.
        /// </summary>
        public SolvirenDBContext(string databaseFile, string password)
        {
            var services = new ServiceCollection().AddLogging(l =>
            {
                l.SetMinimumLevel(LogLevel.Information);
                l.AddNLog("nlog.config");
            });
            _serviceProvider = services.BuildServiceProvider();
            var loggerFactory = _serviceProvider.GetService<ILoggerFactory>();
            _logger = loggerFactory.CreateLogger<SolvirenDBContext>();
            // An empty or null file name leaves _dbFile null, and that null then reaches
            // DBHelper.GetDBPath and the path join.
            if (!string.IsNullOrEmpty(databaseFile))
            {
                _dbFile = databaseFile;
            }
            if (password != null)
            {
                _password = password;
            }
            // Touching Database triggers OnConfiguring, so the key check and any rekey happen
            // during construction, before the schema is created.
            Database.EnsureCreated();
        }


        /// <summary>
        /// The supplied connection is used as is, so the file move in InitializeSQLiteConnection is
        /// skipped.
        /// </summary>
        public SolvirenDBContext(SqliteConnection sqliteConnection)
        {
            if (!string.IsNullOrEmpty(sqliteConnection?.DataSource))
            {
                _dbFile = sqliteConnection.DataSource;
            }
            _logger = LoggerFactory.Create(l => l.AddNLog("nlog.config")).CreateLogger<SolvirenDBContext>();
            connection = sqliteConnection;
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new UserEntityConfiguration());
            modelBuilder.ApplyConfiguration(new AuthHistoryEntityConfiguration());
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A connection made here is the context's own and is disposed with it.
            var ownsConnection = connection == null;
            if (connection == null)
            {
                connection = InitializeSQLiteConnection(DBHelper.GetDBPath(_dbFile));
            }

            // With the second argument false, EF Core leaves a supplied connection undisposed, for
            // its caller to manage.
            optionsBuilder.UseSqlite(connection, ownsConnection);

            if (!IsConnectionOpenable())
            {
                if (oldConnection == null)
                {
                    oldConnection = InitializeOldSQLiteConnection(DBHelper.GetDBPath(_dbFile));
                }

                using (oldConnection)
                using (var command = new SqliteCommand("PRAGMA rekey='" + _newPcode?.Replace("'", "''") + "'", oldConnection))
                {
                    oldConnection.Open();

                    command.ExecuteNonQuery();

                    oldConnection.Close();
                }
            }
        }

        public bool IsConnectionOpenable()
        {
            // 26 is SQLite's SQLITE_NOTADB, raised when the key does not decrypt the file; any
            // other SQLite error propagates to the caller.
            try
            {
                connection.Open();
                return true;
            }
            catch (SqliteException s) when (s.SqliteErrorCode == 26)
            {
                _logger.LogError(s, "Exception at {Timestamp}. Message: {Message}", DateTime.Now, s.Message);
                return false;
            }
        }

        private SqliteConnection InitializeSQLiteConnection(string path)
        {

            string storedDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string newDBPath = string.Join("/", storedDirectoryPath, _dbFile);
            string oldDBPath = string.Join("/", storedDirectoryPath, ConfigurationManager.AppSettings["OldDatabase"]);
            // The old file is moved only when no file with the new name exists yet, so an existing
            // database is never overwritten.
            if (File.Exists(oldDBPath) && !File.Exists(newDBPath))
            {
                File.Move(oldDBPath, newDBPath);
            }

            return new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Password = _password
            }.ToString());
        }

        /// <summary>
        /// Same as the main connection but keyed with the old password from app settings, used only
        /// to rekey.
        /// </summary>
        private SqliteConnection InitializeOldSQLiteConnection(string path)
        {
            return new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Password = _oldPcode
            }.ToString());
        }
    }
}
