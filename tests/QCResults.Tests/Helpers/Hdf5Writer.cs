// Test helper: writes HDF5 result files in the layout read by Zensaro.Data.Hdf5.Hdf5ResultFileReader, with PureHDF.
// Root string attributes = header parameters; groups: group name -> table name -> (column names, rows), each table
// becoming a compound dataset whose members are the columns in order.
// Each column's type is the CLR type of its value in the first row (int, float, double, string, ...); a table needs
// at least one row. Strings are variable-length.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using PureHDF;

namespace QCResults.Tests
{
    internal static class Hdf5Writer
    {
        private static readonly ModuleBuilder Module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("Hdf5WriterRows"), AssemblyBuilderAccess.Run).DefineDynamicModule("Rows");
        private static int typeCount;

        public static void Write(string path, Dictionary<string, string> parameters,
            Dictionary<string, Dictionary<string, (string[] Columns, object[][] Rows)>> groups)
        {
            H5File file = new H5File();
            foreach (KeyValuePair<string, string> p in parameters ?? new Dictionary<string, string>())
                file.Attributes[p.Key] = p.Value;
            foreach (KeyValuePair<string, Dictionary<string, (string[] Columns, object[][] Rows)>> g in groups)
            {
                H5Group group = new H5Group();
                foreach (KeyValuePair<string, (string[] Columns, object[][] Rows)> t in g.Value)
                    group[t.Key] = ToCompoundArray(t.Value);
                file[g.Key] = group;
            }
            file.Write(path);
        }

        // PureHDF writes an array of structs as a compound dataset (public fields = members, in declaration order),
        // so a struct type with one field per column is emitted at run time.
        private static Array ToCompoundArray((string[] Columns, object[][] Rows) table)
        {
            Type rowType;
            lock (Module)
            {
                TypeBuilder builder = Module.DefineType("Row" + typeCount++, TypeAttributes.Public | TypeAttributes.Sealed
                    | TypeAttributes.SequentialLayout, typeof(ValueType));
                for (int i = 0; i < table.Columns.Length; i++)
                    builder.DefineField(table.Columns[i], table.Rows[0][i].GetType(), FieldAttributes.Public);
                rowType = builder.CreateType();
            }
            Array rows = Array.CreateInstance(rowType, table.Rows.Length);
            for (int r = 0; r < table.Rows.Length; r++)
            {
                object row = Activator.CreateInstance(rowType);
                for (int i = 0; i < table.Columns.Length; i++)
                    rowType.GetField(table.Columns[i]).SetValue(row, table.Rows[r][i]);
                rows.SetValue(row, r);
            }
            return rows;
        }
    }
}
