/*
 * Maps one row of a license table to properties and writes it to SQL Server or SAP HANA, choosing
 * the SQL syntax on each call from DbConnectionString.IsHana(). Callers set DBName and TableName
 * first (optionally through SetPrefix), run CreateTableIfNoExist to create or upgrade the schema,
 * and then use Add, Update, GetLatestLicense or RemoveLicense. Add and Update share one parameter
 * builder, and its order must match the column order in each query because HANA binds the ?
 * markers by position. After writing, both decrypt the stored key through LicenseInfoService and,
 * when the key asks for user validation, write a companion row to a user log table.
 */
#region Usings

using System;
using System.Data;
using System.Linq;
using LicenseControlLib.ApiRequests.Services;
using LicenseControlLib.Models;
using LicenseControlLib.Repositorio;

#endregion

namespace LicenseControlLib
{
    public class License
    {
        /// <summary>
        /// Database (or HANA schema) name placed into every query; the parameterless constructor
        /// leaves it null, so it must be set before any database call.
        /// </summary>
        public string DBName { get; set; }
        /// <summary>
        /// Starts as Definition.TableName and may be prefixed by SetPrefix; the user log table name
        /// is derived from it in AddUserLicenseLog.
        /// </summary>
        public string TableName { get; set; }
        public License()
        {
            TableName = Definition.TableName;
        }

        public License(string dbName) : this()
        {
            DBName = dbName;
            TableName = Definition.TableName;
        }

        /// <summary>
        /// Prepends the prefix with an underscore, e.g. prefix "Sap" turns "License" into
        /// "Sap_License"; null or empty leaves the name unchanged, and a second call stacks
        /// prefixes ("B_Sap_License").
        /// </summary>
        public void SetPrefix(string prefix)
        {
            TableName = string.IsNullOrEmpty(prefix) ? TableName : prefix + "_" + TableName;
        }

        public struct Definition
        {
            public static readonly string TableName = "License";
        }

        /// <summary>
        /// Column names used both in the SQL text and, with an "@" in front, as parameter names;
        /// RefData1 and RefData2 store UserLicenseControl and UserLicenseControlInitialized.
        /// </summary>
        public struct FieldsName
        {
            public static readonly string Id = "Id";
            public static readonly string DateAdd = "DateAdd";
            public static readonly string UserName = "UserName";
            public static readonly string MachineName = "MachineName";
            public static readonly string LicenseKey = "LicenseKey";
            public static readonly string ProductName = "ProductName";
            public static readonly string HashLicenseId = "HashLicenseId";
            public static readonly string LastCheck = "LastCheck";
            public static readonly string CnpjDataCheck = "CnpjDataCheck";
            public static readonly string RefData1 = "RefData1";
            public static readonly string RefData2 = "RefData2";
        }

        /// <summary>
        /// Display labels keyed the same way as FieldsName.
        /// </summary>
        public struct FieldsDescription
        {
            public static readonly string Id = "Nº";
            public static readonly string DateAdd = "Data Criação";
            public static readonly string UserName = "UserName";
            public static readonly string MachineName = "MachineName";
            public static readonly string LicenseKey = "LicenseKey";
            public static readonly string ProductName = "Nome do Produto";
            public static readonly string HashLicenseId = "Hash id da licença no plugin";
            public static readonly string LastCheck = "Ultima verificação";
            public static readonly string CnpjDataCheck = "Verificação de dados Cnpj";
            public static readonly string RefData1 = "RefData1";
            public static readonly string RefData2 = "RefData2";
        }
        private const int DefaultIntValue = 0;
        public int Id { get; set; }
        public DateTime DateAdd { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// Maps to the LicenseKey column and holds the encrypted key text that
        /// LicenseInfoService.GetLicense decodes in Add and Update.
        /// </summary>
        public string LicenceKey { get; set; }
        public string ProductName { get; set; }
        public string HashLicenseId { get; set; }
        /// <summary>
        /// Stored encrypted; read and write it as a date through LastCheckDate.
        /// </summary>
        public string LastCheck { get; set; }
        public string CnpjDataCheck { get; set; }
        public string UserLicenseControl { get; set; }
        public string UserLicenseControlInitialized { get; set; }

        /// <summary>
        /// Decrypts LastCheck (null becomes empty) and parses the trimmed text as a date; if
        /// parsing fails, the result is DateTime.MinValue. The setter encrypts value.ToString(), so
        /// both directions rely on the current culture's date format.
        /// </summary>
        public DateTime LastCheckDate
        {
            get
            {
                DateTime date;
                if (DateTime.TryParse(BasicEncrypt.DecryptString(LastCheck ?? string.Empty)?.Trim(), out date))
                {
                    return date;
                }

                return DateTime.MinValue;
            }
            set => LastCheck = BasicEncrypt.EncryptString(value.ToString());
        }

        /// <summary>
        /// Inserts this object as a new row, capturing the generated Id in a local but not in the
        /// Id property, then logs users when the license requires validation.
        /// </summary>
        public void Add(DbConnectionString dbConnectionString)
        {
            long id = 0;

            // The two checks are complementary, so exactly one insert runs.
            if (!dbConnectionString.IsHana())
            {
                var query = "INSERT INTO [" + DBName + "]..[" + TableName + "] ([" + FieldsName.DateAdd + "],[" + FieldsName.UserName + "],[" + FieldsName.MachineName + "],[" +
                            FieldsName.LicenseKey + "],[" + FieldsName.ProductName + "],[" + FieldsName.HashLicenseId + "],[" + FieldsName.LastCheck + "],[" +
                            FieldsName.CnpjDataCheck + "],[" + FieldsName.RefData1 + "],[" + FieldsName.RefData2 + "]) OUTPUT INSERTED.[" + FieldsName.Id + "] VALUES(@" + FieldsName.DateAdd +
                            ",@" + FieldsName.UserName + ",@" + FieldsName.MachineName + ",@" + FieldsName.LicenseKey + ",@" +
                            FieldsName.ProductName + ",@" + FieldsName.HashLicenseId + ",@" + FieldsName.LastCheck + ",@" + FieldsName.CnpjDataCheck + ",@" + FieldsName.RefData1 + ",@" + FieldsName.RefData2 + ")";
                // OUTPUT INSERTED returns the identity of the new row as int, widened into the
                // long id.
                id = SqlDialectSingleton.Instance.ExecuteScalar<int>(query, dbConnectionString, ObterDefinicaoDosParametrosDaQuery());
            }

            if (dbConnectionString.IsHana())
            {
                // HANA uses positional ? markers, so the ten values bind in the order
                // ObterDefinicaoDosParametrosDaQuery adds them, which matches this column list.
                var query = "INSERT INTO \"" + DBName + "\".\"" + TableName + "\" (\"" + FieldsName.DateAdd + "\",\"" + FieldsName.UserName + "\",\"" + FieldsName.MachineName + "\",\"" + FieldsName.LicenseKey + "\",\"" +
                            FieldsName.ProductName + "\",\"" + FieldsName.HashLicenseId + "\",\"" + FieldsName.LastCheck + "\",\"" + FieldsName.CnpjDataCheck + "\",\"" + FieldsName.RefData1 + "\",\"" + FieldsName.RefData2 + "\") VALUES(?,?,?,?,?,?,?,?,?,?);";
                id = SqlDialectSingleton.Instance.InsertHana<long>(query, TableName, dbConnectionString, ObterDefinicaoDosParametrosDaQuery());
            }

            // The key is decrypted only after the insert so that the log row can reference the new
            // id.
            var licenseInfo = LicenseInfoService.GetLicense(LicenceKey);
            if (licenseInfo.ValidaUsuario)
            {
                AddUserLicenseLog(dbConnectionString, licenseInfo, id);
            }
        }
        /// <summary>
        /// Returns a callback that adds the ten column parameters in a fixed order: DateAdd through
        /// RefData2, matching both the INSERT column list and the UPDATE SET list. With withId, Id
        /// is added last because the UPDATE places its WHERE marker after all SET markers.
        /// </summary>
        private Action<IDbCommand> ObterDefinicaoDosParametrosDaQuery(bool withId = false)
        {
            return command =>
            {
                AdicionarNovoParametro(command, FieldsName.DateAdd, DbType.DateTime, DateAdd);
                AdicionarNovoParametro(command, FieldsName.UserName, DbType.StringFixedLength, UserName, 50);
                AdicionarNovoParametro(command, FieldsName.MachineName, DbType.String, MachineName, 400);
                AdicionarNovoParametro(command, FieldsName.LicenseKey, DbType.String, LicenceKey);
                AdicionarNovoParametro(command, FieldsName.ProductName, DbType.String, ProductName, 4000);
                AdicionarNovoParametro(command, FieldsName.HashLicenseId, DbType.String, HashLicenseId, 4000);
                AdicionarNovoParametro(command, FieldsName.LastCheck, DbType.String, LastCheck, 4000);
                AdicionarNovoParametro(command, FieldsName.CnpjDataCheck, DbType.String, CnpjDataCheck);
                AdicionarNovoParametro(command, FieldsName.RefData1, DbType.String, UserLicenseControl);
                AdicionarNovoParametro(command, FieldsName.RefData2, DbType.String, UserLicenseControlInitialized, 100);
                if (withId)
                {
                    AdicionarNovoParametro(command, FieldsName.Id, DbType.Int32, Id);
                }
            };

        }

        /// <summary>
        /// Adds one parameter named "@" + name; a size is set only when given, e.g. 50 for UserName
        /// and 4000 for ProductName.
        /// </summary>
        private void AdicionarNovoParametro(IDbCommand command, string name, DbType type, object value, int? size = null)
        {
            var param = command.CreateParameter();
            param.ParameterName = "@" + name;
            param.DbType = type;
            // Null becomes DBNull.Value, because ADO.NET providers do not send a null reference as
            // SQL NULL.
            param.Value = value == null ? DBNull.Value : value;
            if (size != null)
            {
                param.Size = size.Value;
            }

            command.Parameters.Add(param);
        }

        /// <summary>
        /// Overwrites every column of the row whose key equals the Id property, then logs users
        /// when the license requires validation.
        /// </summary>
        public void Update(DbConnectionString dbConnectionString)
        {
            string query = "UPDATE [" + DBName + "]..[" + TableName + "] SET [" + FieldsName.DateAdd + "]=@" + FieldsName.DateAdd + ",[" + FieldsName.UserName + "]=@" + FieldsName.UserName + ",[" + FieldsName.MachineName +
                "]=@" + FieldsName.MachineName + ",[" + FieldsName.LicenseKey + "]=@" + FieldsName.LicenseKey + ",[" + FieldsName.ProductName + "]=@" + FieldsName.ProductName + ",[" + FieldsName.HashLicenseId + "]=@" + FieldsName.HashLicenseId + ",[" +
                FieldsName.LastCheck + "]=@" + FieldsName.LastCheck + ",[" + FieldsName.CnpjDataCheck + "]=@" + FieldsName.CnpjDataCheck + ",[" + FieldsName.RefData1 + "]=@" + FieldsName.RefData1 + ",[" + FieldsName.RefData2 + "]=@" + FieldsName.RefData2 +
                " WHERE [" + FieldsName.Id + "]=@" + FieldsName.Id;
            // For HANA the bracketed SQL Server text is rewritten by ReplaceForHana and each named
            // marker becomes ?, leaving eleven positional markers in the same order as the
            // parameters.
            if (dbConnectionString.IsHana())
            {
                query = dbConnectionString.ReplaceForHana(query);
                query = query.Replace("@" + FieldsName.DateAdd, "?").Replace("@" + FieldsName.UserName, "?")
                    .Replace("@" + FieldsName.MachineName, "?").Replace("@" + FieldsName.LicenseKey, "?")
                    .Replace("@" + FieldsName.ProductName, "?").Replace("@" + FieldsName.HashLicenseId, "?")
                    .Replace("@" + FieldsName.LastCheck, "?").Replace("@" + FieldsName.CnpjDataCheck, "?")
                    .Replace("@" + FieldsName.RefData1, "?").Replace("@" + FieldsName.RefData2, "?").Replace("@" + FieldsName.Id, "?");
            }
            SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString, ObterDefinicaoDosParametrosDaQuery(true));

            // Unlike Add, the log references the existing Id property.
            var licenseInfo = LicenseInfoService.GetLicense(LicenceKey);
            if (licenseInfo.ValidaUsuario)
            {
                AddUserLicenseLog(dbConnectionString, licenseInfo, Id);
            }
        }

        /// <summary>
        /// Brings the table up to the current schema. It creates the base six-column table when it
        /// is missing, otherwise adjusts its primary key, and then adds each later column and
        /// widens LicenseKey. Each step checks existing state first, so repeated calls are
        /// harmless.
        /// </summary>
        public void CreateTableIfNoExist(DbConnectionString dbConnectionString)
        {
            var isHana = dbConnectionString.IsHana();
            // A result of zero or less means the table was not found.
            if (QueryService.ExistsTableSql(dbConnectionString, DBName, TableName) <= 0)
            {
                if (isHana)
                {
                    string query = "CREATE COLUMN TABLE \"" + DBName + "\".\"" + TableName + "\" (\"Id\" int not null primary key generated by default as IDENTITY, \"DateAdd\" datetime NULL,\"UserName\" nvarchar(50) NULL,\"MachineName\" nvarchar(400) NULL,\"LicenseKey\" nvarchar(4000) NULL,\"ProductName\" nvarchar(4000) NULL )";
                    SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                }
                else
                {
                    string query = @"CREATE TABLE [" + DBName + "]..[" + TableName + @"](
	                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                        [DateAdd] [datetime] NULL,
	                        [UserName] [nvarchar](50) NULL,
	                        [MachineName] [nvarchar](400) NULL,
	                        [LicenseKey] [nvarchar](4000) NULL,
	                        [ProductName] [nvarchar](4000) NULL 
                         CONSTRAINT [PK_" + TableName + @"] PRIMARY KEY CLUSTERED 
                        (
	                        [Id] ASC
                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                        ) ON [PRIMARY]";
                    SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                }
            }
            else
            {
                // Applied only to a table that already existed; a newly created one already has
                // its key defined.
                QueryService.AlterPrimaryKeyIfWrong(dbConnectionString, DBName, TableName);
            }

            // Each column is added only if missing; these run before UpdateColumnTypeLicenseKey,
            // which only changes the type of an existing column.
            AddHashLicenseIdColumn(dbConnectionString);
            AddLastCheckColumn(dbConnectionString);
            AddCnpjDataCheckColumn(dbConnectionString);
            AddUserLicenseControlColumn(dbConnectionString);
            AddUserLicenseControlInitializedColumn(dbConnectionString);
            UpdateColumnTypeLicenseKey(dbConnectionString);
        }

        /// <summary>
        /// Adds HashLicenseId as nvarchar(4000) when it is missing, using SQL Server syntax by
        /// default and replacing the statement for HANA; the next four methods follow the same
        /// pattern for their own columns.
        /// </summary>
        protected void AddHashLicenseIdColumn(DbConnectionString dbConnectionString)
        {
            if (QueryService.ExistsColumn(dbConnectionString, DBName, FieldsName.HashLicenseId, TableName) <= 0)
            {
                string query = string.Format(@"ALTER TABLE [{0}]..[{1}] 
                                             ADD {2} nvarchar(4000) NULL;", DBName, TableName, FieldsName.HashLicenseId);

                if (dbConnectionString.IsHana())
                {
                    query = string.Format(@"ALTER TABLE ""{0}"".""{1}"" ADD(""{2}"" NVARCHAR(4000) NULL)", DBName, TableName, FieldsName.HashLicenseId);
                }

                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
            }
        }

        protected void AddLastCheckColumn(DbConnectionString dbConnectionString)
        {
            if (QueryService.ExistsColumn(dbConnectionString, DBName, FieldsName.LastCheck, TableName) <= 0)
            {
                string query = string.Format(@"ALTER TABLE [{0}]..[{1}] 
                                             ADD {2} nvarchar(4000) NULL;", DBName, TableName, FieldsName.LastCheck);

                if (dbConnectionString.IsHana())
                {
                    query = string.Format(@"ALTER TABLE ""{0}"".""{1}"" ADD(""{2}"" NVARCHAR(4000) NULL)", DBName, TableName, FieldsName.LastCheck);
                }

                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
            }
        }

        /// <summary>
        /// SQL Server gets nvarchar(max), while HANA gets NVARCHAR(5000) for the same column.
        /// </summary>
        protected void AddCnpjDataCheckColumn(DbConnectionString dbConnectionString)
        {
            if (QueryService.ExistsColumn(dbConnectionString, DBName, FieldsName.CnpjDataCheck, TableName) <= 0)
            {
                string query = string.Format(@"ALTER TABLE [{0}]..[{1}] 
                                             ADD {2} nvarchar(max) NULL;", DBName, TableName, FieldsName.CnpjDataCheck);

                if (dbConnectionString.IsHana())
                {
                    query = string.Format(@"ALTER TABLE ""{0}"".""{1}"" ADD(""{2}"" NVARCHAR(5000) NULL)", DBName, TableName, FieldsName.CnpjDataCheck);
                }

                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
            }
        }

        protected void AddUserLicenseControlColumn(DbConnectionString dbConnectionString)
        {
            var coluna = FieldsName.RefData1;
            if (QueryService.ExistsColumn(dbConnectionString, DBName, coluna, TableName) <= 0)
            {
                string query = string.Format(@"ALTER TABLE [{0}]..[{1}] 
                                             ADD {2} nvarchar(max) NULL;", DBName, TableName, coluna);

                if (dbConnectionString.IsHana())
                {
                    query = string.Format(@"ALTER TABLE ""{0}"".""{1}"" ADD(""{2}"" NVARCHAR(5000) NULL)", DBName, TableName, coluna);
                }

                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
            }
        }

        protected void AddUserLicenseControlInitializedColumn(DbConnectionString dbConnectionString)
        {
            var coluna = FieldsName.RefData2;
            if (QueryService.ExistsColumn(dbConnectionString, DBName, coluna, TableName) <= 0)
            {
                string query = string.Format(@"ALTER TABLE [{0}]..[{1}] 
                                             ADD {2} nvarchar(100) NULL;", DBName, TableName, coluna);

                if (dbConnectionString.IsHana())
                {
                    query = string.Format(@"ALTER TABLE ""{0}"".""{1}"" ADD(""{2}"" NVARCHAR(100) NULL)", DBName, TableName, coluna);
                }

                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
            }
        }

        /// <summary>
        /// Widens LicenseKey to a large text type: CLOB on HANA, nvarchar(max) on SQL Server. It
        /// does nothing when the column already has that type or when no type is returned.
        /// </summary>
        protected void UpdateColumnTypeLicenseKey(DbConnectionString dbConnectionString)
        {
            var dataType = QueryService.GetColumnDataType(dbConnectionString, DBName, TableName, FieldsName.LicenseKey);

            if (dbConnectionString.IsHana())
            {
                if (string.IsNullOrWhiteSpace(dataType) || dataType.Equals("CLOB", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // HANA path in four ordered steps: add a CLOB temporary column, copy the data into
                // it, drop the old column, then rename the temporary column. Dropping before
                // copying would lose the keys.
                string query = $@"ALTER TABLE ""{DBName}"".""{TableName}"" ADD(""LicenseKeyTEMP"" CLOB)";
                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                query = $@"UPDATE ""{DBName}"".""{TableName}"" SET ""LicenseKeyTEMP"" = ""LicenseKey""";
                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                query = $@"ALTER TABLE ""{DBName}"".""{TableName}"" DROP (""LicenseKey"")";
                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                query = $@"RENAME COLUMN ""{DBName}"".""{TableName}"".""LicenseKeyTEMP"" TO ""LicenseKey""";
                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString);
                return;
            }
            else if (string.IsNullOrWhiteSpace(dataType) || dataType.Equals("nvarchar(max)", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // This statement names the dbo schema explicitly, unlike the DBName..Table form used
            // elsewhere in the class.
            string query2 = $@"ALTER TABLE [{DBName}].[dbo].[{TableName}] ALTER COLUMN [LicenseKey] NVARCHAR(MAX);";
            SqlDialectSingleton.Instance.ExecuteSql(query2, dbConnectionString);
        }

        /// <summary>
        /// Returns the row with the highest Id for the product, or null when none matches. The
        /// product name is placed in the SQL as a literal after doubling single quotes, so "O'Neil"
        /// becomes 'O''Neil'.
        /// </summary>
        public License GetLatestLicense(DbConnectionString dbConnectionString, string productName)
        {
            string query;
            var safeProductName = productName?.Replace("'", "''");

            if (dbConnectionString.IsHana())
            {
                query = "SELECT TOP 1 * FROM \"" + DBName + "\".\"" + TableName + "\" WHERE \"" + FieldsName.ProductName +
                        "\" = '" + safeProductName + "' ORDER BY \"" + FieldsName.Id + "\" DESC";
                return SqlDialectSingleton.Instance.Get(query, dbConnectionString, reader => DataReaderToLicense(reader))
                    .FirstOrDefault();
            }
            query = "SELECT TOP 1 * FROM [" + DBName + "]..[" + TableName + "] WHERE " + FieldsName.ProductName +
                    " = '" + safeProductName + "' ORDER BY " + FieldsName.Id + " DESC";
                return SqlDialectSingleton.Instance.Get(query, dbConnectionString, reader => DataReaderToLicense(reader))
                    .FirstOrDefault();
        }

        /// <summary>
        /// Deletes every row for the product, not only the latest; a null product name is sent as
        /// an empty string.
        /// </summary>
        public void RemoveLicense(DbConnectionString dbConnectionString, string productName)
        {
            Action<IDbCommand> parametros = command =>
                AdicionarNovoParametro(command, FieldsName.ProductName, DbType.String, productName ?? string.Empty);

            if (dbConnectionString.IsHana())
            {
                // The single ? binds positionally to the one parameter; the SQL Server branch
                // binds it by the name @ProductName.
                var queryHana = $@"DELETE FROM ""{DBName}"".""{TableName}"" where ""ProductName"" = ?";
                SqlDialectSingleton.Instance.ExecuteSql(queryHana, dbConnectionString, parametros);
            }
            else
            {
                var query = $@"DELETE [{DBName}].[dbo].[{TableName}] where ProductName = @{FieldsName.ProductName}";
                SqlDialectSingleton.Instance.ExecuteSql(query, dbConnectionString, parametros);
            }
        }

        /// <summary>
        /// DateAdd is cast directly, so that column must hold a value. String columns use as, which
        /// turns DBNull into null.
        /// </summary>
        private static License DataReaderToLicense(IDataReader reader)
        {
            return new License
            {
                Id = Convert.ToInt32(reader[FieldsName.Id]),
                DateAdd = (DateTime)reader[FieldsName.DateAdd],
                UserName = reader[FieldsName.UserName] as string,
                MachineName = reader[FieldsName.MachineName] as string,
                LicenceKey = reader[FieldsName.LicenseKey] as string,
                ProductName = reader[FieldsName.ProductName] as string,
                HashLicenseId = reader[FieldsName.HashLicenseId] as string,
                LastCheck = reader[FieldsName.LastCheck] as string,
                CnpjDataCheck = reader[FieldsName.CnpjDataCheck] as string,
                UserLicenseControl = reader[FieldsName.RefData1] as string,
                UserLicenseControlInitialized = reader[FieldsName.RefData2] as string
            };
        }

        /// <summary>
        /// Writes one audit row to the table TableName + "LogUser" (e.g. "Sap_LicenseLogUser"),
        /// creating that table first if needed. The row records the linked users from the key, the
        /// SAP users not among them, this row's UserName, the current machine and time, and the
        /// license row id.
        /// </summary>
        private void AddUserLicenseLog(DbConnectionString dbConnectionString, LicenseInfo licenseInfo, long id)
        {
            LicenseLogUser licenseLogUser = new LicenseLogUser();
            licenseLogUser.TableName = TableName + "LogUser";
            licenseLogUser.DBName = DBName;
            licenseLogUser.CreateTableLicenseLogUserIfNoExist(dbConnectionString, DBName);
            var dadosDoSistemaService = new DadosDoSistemaService(dbConnectionString);
            // SAP users whose code is absent from LinkedUsers are treated as not assigned to the
            // license; the comparison is an exact string match.
            var usersWithoutLicense = dadosDoSistemaService.ObterUsuariosDoSap().Where(user => !licenseInfo.LinkedUsers.Contains(user.CodigoDoUsuario)).ToList();
            licenseLogUser.LicenseUsers = String.Join(",",licenseInfo.LinkedUsers);
            licenseLogUser.UserName = UserName;
            licenseLogUser.DateAdd = DateTime.Now;
            licenseLogUser.MachineName = Environment.MachineName;
            licenseLogUser.UnassignedUserLicense = String.Join(",", usersWithoutLicense.Select(x => x.CodigoDoUsuario));
            licenseLogUser.LicenseId = id;
            licenseLogUser.Add(dbConnectionString);
        }
    }
}
