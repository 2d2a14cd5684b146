/*
 * Runs one [SqlFunction] method from the selleNex assembly outside SQL Server, with its name and
 * arguments taken from the command line. Main finds the method by name and turns each later
 * argument into the matching parameter type. It then prints a scalar result directly or, when the
 * attribute names a FillRow method, prints each row as "column: value" lines followed by a blank
 * line. A bad name, argument count or argument text gives exit code 2, and an exception from the
 * function gives 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.SqlServer.Server;

namespace SqlHost
{
    /// <summary>
    /// Plays SQL Server's part: calls a [SqlFunction] of the library by name and, for a
    /// table-valued function, reads every row through its FillRow method.
    /// Usage: SqlHost.exe FunctionName arg1 arg2 ...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var function = args.Length > 0 ? FindFunction(args[0]) : null;
            // values stays null when the name is unknown or the arguments do not fit, and both
            // cases show the usage text.
            var values = function != null ? ToParameters(function, args) : null;
            if (values == null)
            {
                Console.Error.WriteLine("usage: SqlHost.exe FunctionName arg1 arg2 ... (the function's own arguments, NULL for a SQL NULL)");
                return 2;
            }

            try
            {
                // A function counts as table-valued only when its attribute gives a non-empty
                // FillRowMethodName.
                if (string.IsNullOrEmpty(Attribute(function).FillRowMethodName))
                {
                    Console.WriteLine(Text(function.Invoke(null, values)));
                    return 0;
                }

                // Rows reads every row before anything is printed, so an error partway through
                // prints no rows.
                foreach (var row in Rows(function, values))
                {
                    foreach (var column in row)
                    {
                        Console.WriteLine(column.Key + ": " + column.Value);
                    }
                    Console.WriteLine();
                }
                return 0;
            }
            catch (TargetInvocationException e)
            {
                // SQL Server ends the statement with an error when the function throws.
                Console.Error.WriteLine("error: " + e.InnerException.Message);
                return 1;
            }
        }

        public static MethodInfo FindFunction(string name)
        {
            // Only public static methods carrying SqlFunctionAttribute match, and the first match
            // found is used when several types share the name.
            return typeof(selleNex.Common.CommonCarrierCommunicator).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == name && Attribute(m) != null);
        }

        /// <summary>
        /// Calls the table-valued function and reads each returned row through its FillRow
        /// method, with the columns named as in its TableDefinition.
        /// </summary>
        public static List<Dictionary<string, string>> Rows(MethodInfo function, params object[] values)
        {
            var attribute = Attribute(function);
            var fillRow = function.DeclaringType.GetMethod(attribute.FillRowMethodName);
            // Each comma-separated column definition is trimmed and cut at its first space or tab,
            // so "Name nvarchar(50), Weight int" gives Name and Weight.
            var columns = attribute.TableDefinition.Split(',').Select(c => c.Trim().Split(' ', '\t')[0]).ToArray();

            var rows = new List<Dictionary<string, string>>();
            foreach (var rowObject in (IEnumerable)function.Invoke(null, values))
            {
                // Slot 0 holds the row object, and FillRow writes one value per column into the
                // later slots as out parameters, which the array receives back after the call.
                var cells = new object[columns.Length + 1];
                cells[0] = rowObject;
                fillRow.Invoke(null, cells);
                var row = new Dictionary<string, string>();
                for (var i = 0; i < columns.Length; i++)
                {
                    row[columns[i]] = Text(cells[i + 1]);
                }
                rows.Add(row);
            }
            return rows;
        }

        static SqlFunctionAttribute Attribute(MethodInfo method)
        {
            return (SqlFunctionAttribute)method.GetCustomAttribute(typeof(SqlFunctionAttribute));
        }

        /// <summary>
        /// Turns the arguments after the function name into its parameters' types, or gives null
        /// when their count or one of them does not fit.
        /// </summary>
        static object[] ToParameters(MethodInfo function, string[] args)
        {
            var parameters = function.GetParameters();
            // args still holds the function name, so "F a b" must meet exactly two parameters.
            if (parameters.Length != args.Length - 1) return null;
            try
            {
                return parameters.Select((p, i) => ToParameter(args[i + 1], p.ParameterType)).ToArray();
            }
            catch (FormatException)
            {
                return null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static object ToParameter(string arg, Type type)
        {
            // "NULL" becomes a null only for string, SqlString and SqlXml; for int or bool it
            // fails parsing with FormatException, and ToParameters turns that into null.
            var isNull = arg == "NULL";
            if (type == typeof(string)) return isNull ? null : arg;
            if (type == typeof(int)) return int.Parse(arg);
            // Like a SQL bit, "1" and "0" are accepted, and any other text goes to bool.Parse,
            // such as "true".
            if (type == typeof(bool)) return arg == "1" || (arg != "0" && bool.Parse(arg));
            if (type == typeof(SqlString)) return isNull ? SqlString.Null : new SqlString(arg);
            if (type == typeof(SqlXml)) return isNull ? SqlXml.Null : new SqlXml(XmlReader.Create(new StringReader(arg)));
            // ToParameters does not catch this exception, so it escapes Main.
            throw new NotSupportedException("Parameter type " + type.Name);
        }

        static string Text(object value)
        {
            var nullable = value as INullable;
            // A null reference and a SQL null value both print as NULL.
            if (value == null || (nullable != null && nullable.IsNull)) return "NULL";
            var xml = value as SqlXml;
            return xml != null ? xml.Value : value.ToString();
        }
    }
}
