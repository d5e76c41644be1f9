/*
 * Declares the operations used against the CMDB database: running command text for a data set, a
 * scalar or no result (optionally with SQL parameters), and running a whole script with a logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Common
{
    public interface ICmdbDatabase
    {
        string ConnectionString { get; }
        bool IsIntegratedSecurityEnabled { get; }
        DataSet ExecuteDataSet(string commandText);
        void ExecuteNonQuery(string commandText);
        void ExecuteNonQuery(string commandText, List<SqlParameter> parameters);
        object ExecuteScalar(string commandText);
        void ExecuteSqlScript(string scriptTex, Action<string> logger);
    }
}
