/*
 * Opens a SQLite annotation database read-only and streams the rows of one table as object arrays
 * through the IEnumerator interface. Each constructor opens the connection, runs a select on the
 * quoted table name, optionally followed by a caller-supplied filter clause, and records the
 * column names in Columns. One constructor first reads the two-column Information table into a
 * dictionary. Callers index Current by positions found in Columns, advance with MoveNext until it
 * returns false, and must call Dispose to release the reader and the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Forward-only enumerator over one query result; it cannot be restarted because Reset throws.
    /// </summary>
    internal class AnnotationReader : System.Collections.Generic.IEnumerator<object[]>
    {
        /// <summary>
        /// Column names in result order, filled before the first MoveNext; their positions match
        /// the indexes of each Current array.
        /// </summary>
        public string[] Columns { get; private set; }

        SQLiteConnection _connection;
        SQLiteDataReader _reader;
        /// <summary>
        /// Row returned by Current; it is null until the first successful MoveNext.
        /// </summary>
        object[] _current;

        /// <summary>
        /// Reads every row of tableName with no filter.
        /// </summary>
        public AnnotationReader(string databaseFilePath, string tableName)
        {
            try
            {
                _connection = new SQLiteConnection(String.Format("Data Source={0}; Read Only=true; ", databaseFilePath));

                _connection.Open();

                using (SQLiteCommand com = _connection.CreateCommand())
                {
                    com.CommandText = String.Format("select * from {0}", QuoteIdentifier(tableName));
                    _reader = com.ExecuteReader();

                    Columns = new string[_reader.FieldCount];

                    for (int i = 0; i < _reader.FieldCount; i++)
                    {
                        Columns[i] = _reader.GetName(i);
                    }
                }
            }
            catch
            {
                // A failed open or query closes the connection before the exception is rethrown,
                // so no connection is left open.
                if(_connection != null)
                    _connection.Close();

                // Rethrow
                throw;
            }
        }

        /// <summary>
        /// Loads the Information table first and then opens the reader on tableName with the given
        /// filter.
        /// </summary>
        public AnnotationReader(string databaseFilePath, string tableName, string filter, out Dictionary<string, string> infoTableValues)
        {
            try
            {
                _connection = new SQLiteConnection(String.Format("Data Source={0}; Read Only=true; ", databaseFilePath));

                _connection.Open();

                infoTableValues = null;
                // Order matters, because GetInformationTableValues disposes its reader before
                // GetTableData assigns the reader that MoveNext uses.
                GetInformationTableValues(out infoTableValues);
                GetTableData(tableName, filter);
            }
            catch
            {
                if (_connection != null)
                    _connection.Close();

                // Rethrow
                throw;
            }
        }

        public AnnotationReader(string databaseFilePath, string tableName, string filter)
        {
            try
            {
                _connection = new SQLiteConnection(String.Format("Data Source={0}; Read Only=true; ", databaseFilePath));

                _connection.Open();
                GetTableData(tableName, filter);
            }
            catch 
            {
                if (_connection != null)
                    _connection.Close();
                
                // Rethrow
                throw;
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any embedded quote, so my"tab becomes
        /// "my""tab"; null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private void GetTableData(string tableName, string filter)
        {
            using (SQLiteCommand com = _connection.CreateCommand())
            {
                // The filter follows the quoted table name as given, so it must be a complete SQL
                // clause such as a where clause, or empty.
                com.CommandText = String.Format("select * from {0} {1}", QuoteIdentifier(tableName), filter);
                _reader = com.ExecuteReader();

                Columns = new string[_reader.FieldCount];

                for (int i = 0; i < _reader.FieldCount; i++)
                {
                    Columns[i] = _reader.GetName(i);
                }
            }
        }

        /// <summary>
        /// Treats the first two columns of each Information row as a key and a value.
        /// </summary>
        private void GetInformationTableValues(out Dictionary<string, string> infoTableValues)
        {
            using (SQLiteCommand com = _connection.CreateCommand())
            {
                com.CommandText = String.Format("select * from Information");
                _reader = com.ExecuteReader();

                object[] values = null;
                infoTableValues = new Dictionary<string, string> ();

                while (_reader.Read())
                {
                    values = new object[2];

                    _reader.GetValues(values);
                    // Dictionary.Add throws on a repeated key, so duplicate keys in Information
                    // make construction fail.
                    infoTableValues.Add(values[0].ToString(), values[1].ToString());
                }
                // Disposed here so that _reader can be reused for the main table query.
                _reader.Dispose();
            }
        }

        public object[] Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Disposes the reader before its connection and nulls both, so a second Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Allocates a new array for every row, so arrays a caller has kept from Current are not
        /// overwritten by later rows.
        /// </summary>
        public bool MoveNext()
        {
            if (_reader.Read())
            {
                _current = new object[Columns.Length];
                _reader.GetValues(_current);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }

}
