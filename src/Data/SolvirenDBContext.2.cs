using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data.Configuration;
using System.Configuration;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Solviren.App.Desktop.Data.Entity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using NLog.Extensions.Logging;

namespace Solviren.App.Desktop.Data
{
    public class SolvirenDBContext : DbContext
    {
        #region Private members
        private readonly string _dbFile;
        private readonly string? _password;
        /// <summary>
        /// The _old pcode
        /// </summary>
        private readonly string? _oldPcode = ConfigurationManager.AppSettings["oldPassword"];

        /// <summary>
        /// The _new pcode
        /// </summary>
        private readonly string? _newPcode = ConfigurationManager.AppSettings["DBPassword"];
        private SqliteConnection connection;
        private SqliteConnection oldConnection;

        /// <summary>
        /// The _logger
        /// </summary>
        private readonly ILogger _logger;

        private readonly ServiceProvider _serviceProvider;
        #endregion

        #region Public members

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public DbSet<UserEntity> User { get; set; }


        /// <summary>
        /// Gets or sets the audit log.
        /// </summary>
        /// <value>
        /// The audit log.
        /// </value>
        public DbSet<AuditEntity> Audit { get; set; }

        /// <summary>
        /// Gets or sets the authentication history.
        /// </summary>
        /// <value>
        /// The authentication history.
        /// </value>
        public DbSet<AuthHistoryEntity> AuthHistory { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvirenDBContext"/> class.
        /// </summary>
        public SolvirenDBContext()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvirenDBContext"/> class.
        /// </summary>
        /// <param name="databaseFile">The database files</param>
        /// <param name="password">Database password</param>
        public SolvirenDBContext(string databaseFile, string password)
        {
            ServiceCollection serviceCollection = new ServiceCollection();
            _serviceProvider = serviceCollection
            .AddLogging(logBuilder => {
                logBuilder
                    .SetMinimumLevel(LogLevel.Information);
                logBuilder
                .AddNLog("nlog.config");

            })
            .BuildServiceProvider();
            _logger = _serviceProvider.GetService<ILoggerFactory>().CreateLogger(typeof(SolvirenDBContext));
            if (!string.IsNullOrEmpty(databaseFile))
            {
                _dbFile = databaseFile;
            }

            if (password != null)
            {
                _password = password;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvirenDBContext"/> class.
        /// </summary>
        /// <param name="sqliteConnection">The sqlite connection.</param>
        public SolvirenDBContext(SqliteConnection sqliteConnection)
        {
            // A null connection or one with no data source leaves _dbFile unset.
            if (!string.IsNullOrEmpty(sqliteConnection?.DataSource))
            {
                _dbFile = sqliteConnection.DataSource;
            }
            _logger = LoggerFactory.Create(logBuilder => logBuilder.AddNLog("nlog.config")).CreateLogger(typeof(SolvirenDBContext));
            connection = sqliteConnection;
        }

        #endregion

        #region entity configuration

        /// <summary>
        /// Override this method to further configure the model that was discovered by convention from the entity types
        /// exposed in <see cref="T:Microsoft.EntityFrameworkCore.DbSet`1" /> properties on your derived context. The resulting model may be cached
        /// and re-used for subsequent instances of your derived context.
        /// </summary>
        /// <param name="modelBuilder">The builder being used to construct the model for this context. Databases (and other extensions) typically
        /// define extension methods on this object that allow you to configure aspects of the model that are specific
        /// to a given database.</param>
        /// <remarks>
        /// If a model is explicitly set on the options for this context (via <see cref="M:Microsoft.EntityFrameworkCore.DbContextOptionsBuilder.UseModel(Microsoft.EntityFrameworkCore.Metadata.IModel)" />)
        /// then this method will not be run.
        /// </remarks>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new UserEntityConfiguration());
            modelBuilder.ApplyConfiguration(new AuthHistoryEntityConfiguration());
        }

        #endregion

        #region connection configurations
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A connection passed to the constructor is reused. Otherwise one is built from the
            // file name and the current password; that one is the context's own and is disposed
            // with it.
            var ownsConnection = connection == null;
            if (connection == null)
            {
                connection = InitializeSQLiteConnection(DBHelper.GetDBPath(this._dbFile));
            }
            optionsBuilder.UseSqlite(connection, ownsConnection);

            // If the file does not open with the current password, it is assumed to still use the
            // old one and is re-keyed in place. IsConnectionOpenable leaves the main connection
            // open when it succeeds.
            if (!IsConnectionOpenable())
            {
                if (oldConnection == null)
                {
                    oldConnection = InitializeOldSQLiteConnection(DBHelper.GetDBPath(this._dbFile));
                }

                // Single quotes are doubled so the password stays one SQL string literal. Rekey
                // re-encrypts the whole file with the new password.
                using (oldConnection)
                using (var command = new SqliteCommand($"PRAGMA rekey='{this._newPcode?.Replace("'", "''")}'", oldConnection))
                {
                    // This connection carries the old password, so it can open the file before the
                    // key changes. It is closed again, so later work uses only the main
                    // connection.
                    oldConnection.Open();
                    command.ExecuteNonQuery();
                    oldConnection.Close();
                }
            }
        }

        public bool IsConnectionOpenable()
        {
            bool value = false;

            try
            {
                connection.Open();
                value = true;
            }
            catch (SqliteException ex) when (ex.SqliteErrorCode == 26)
            {
                _logger.LogError(ex, "Exception at {Timestamp}. Message: {Message}", DateTime.Now, ex.Message);
            }

            return value;
        }

        SqliteConnection InitializeSQLiteConnection(string databaseFile)
        {
            // we are putting the database in a default location
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The file from the old location is moved only when no file exists yet at the new one,
            // so an existing database is never overwritten. The move runs before the connection is
            // built, so the first open already finds the file.
            var appdata = string.Join("/", path, this._dbFile);
            var userDataPath = string.Join("/", path, ConfigurationManager.AppSettings["OldDatabase"]);
            if (File.Exists(userDataPath) && !File.Exists(appdata))
            {
                File.Move(userDataPath, appdata);
            }

            // The builder quotes the values, so a password with separators still forms a valid
            // connection string.
            var sqliteConnection = new SqliteConnectionStringBuilder
            {
                DataSource = databaseFile,
                Password = this._password
            };
            return new SqliteConnection(sqliteConnection.ToString());
        }

        SqliteConnection InitializeOldSQLiteConnection(string databaseFile)
        {
            var sqliteConnection = new SqliteConnectionStringBuilder
            {
                DataSource = databaseFile,
                Password = this._oldPcode
            };
            return new SqliteConnection(sqliteConnection.ToString());
        }

        #endregion
    }
}
