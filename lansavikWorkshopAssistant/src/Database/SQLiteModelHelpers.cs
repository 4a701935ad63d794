/*
 * Checks whether an existing SQLite table can still store a model type. Describe<T> lists the
 * model's mapped properties by lowercase name, and CompareTableSchema<T> walks the table's columns
 * from GetTableInfo. It fails when a NOT NULL column has no property, or maps to a property not
 * marked NotNull, as inserts could then break the constraint.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace lansavik.WorkshopAssistant.Database
{
    class SQLiteModelHelpers
    {
        private class FieldDef
        {
            public string Name { get; }
            public bool NotNull { get; }

            private FieldDef(string strName, bool blnNotNull)
            {
                Name = strName;
                NotNull = blnNotNull;
            }

            /// <summary>
            /// Maps only properties with a public setter and no Ignore attribute; a PrimaryKey
            /// counts as not null. Two names differing only in case make Add throw, which InitTable
            /// treats as a mismatch.
            /// </summary>
            public static Dictionary<string, FieldDef> Describe<T>()
                where T : Row, new()
            {
                Dictionary<string, FieldDef> retVal = new Dictionary<string, FieldDef>();
                foreach (PropertyInfo tProp in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (tProp.GetSetMethod() != null && tProp.GetCustomAttribute<IgnoreAttribute>() == null)
                    {
                        retVal.Add(tProp.Name.ToLower(), new FieldDef(tProp.Name, tProp.GetCustomAttribute<NotNullAttribute>() != null || tProp.GetCustomAttribute<PrimaryKeyAttribute>() != null));
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Columns missing from the table are not checked here, since CreateTable adds them
        /// beforehand. Example: a column with notnull 1 whose property has neither NotNull nor
        /// PrimaryKey returns false.
        /// </summary>
        public static bool CompareTableSchema<T>(SQLiteConnection scConnection)
            where T : Row, new()
        {
            Dictionary<string, FieldDef> dictDef = FieldDef.Describe<T>();
            Dictionary<string, SQLiteConnection.ColumnInfo> dictInfo = new Dictionary<string, SQLiteConnection.ColumnInfo>();
            FieldDef fldDef;
            foreach (SQLiteConnection.ColumnInfo sciInfo in scConnection.GetTableInfo(typeof(T).Name))
            {
                // Lowercase keys let columns match properties regardless of case.
                dictInfo[sciInfo.Name.ToLower()] = sciInfo;
            }
            foreach (KeyValuePair<string, SQLiteConnection.ColumnInfo> kvInfo in dictInfo)
            {
                SQLiteConnection.ColumnInfo sciInfo = kvInfo.Value;
                if (dictDef.ContainsKey(kvInfo.Key))
                {
                    fldDef = dictDef[kvInfo.Key];
                    if (sciInfo.notnull == 0 || fldDef.NotNull)
                    {
                        // The column is nullable, or the field is expected to be not null as well; the column still matches the field.
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (sciInfo.notnull!=0)
                {
                    // This column appears to not be used anymore as a field, but has a not null constraint against it, thus field removal has occurred.
                    return false;
                }
            }
            return true;
        }
    }
}
