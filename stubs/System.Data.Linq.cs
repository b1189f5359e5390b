// Stand-in for LINQ to SQL (System.Data.Linq), which talks only to SQL Server:
// the members Calmebex calls, handed on to MariaDB through MySqlConnector.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace System.Data.Linq.Mapping
{
    public class TableAttribute : Attribute { public string Name { get; set; } }

    public class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
    }
}

namespace System.Data.Linq
{
    using Mapping;

    public class DataContext
    {
        readonly string connectionString;
        readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        public DataContext(string connectionString) { this.connectionString = connectionString; }

        public Table<T> GetTable<T>() where T : class
        {
            if (!tables.ContainsKey(typeof(T))) tables[typeof(T)] = new Table<T>(this);
            return (Table<T>)tables[typeof(T)];
        }

        /// <summary>
        /// No transaction here, unlike the real SubmitChanges, so a failure midway leaves earlier
        /// statements applied.
        /// </summary>
        public void SubmitChanges()
        {
            using (var connection = Open())
                foreach (var table in tables.Values) table.Submit(connection);
        }

        internal MySqlConnection Open()
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }

    interface ITable { void Submit(MySqlConnection connection); }

    public class Table<T> : IEnumerable<T>, ITable where T : class
    {
        readonly DataContext context;
        readonly string name = typeof(T).GetCustomAttribute<TableAttribute>().Name;
        readonly PropertyInfo[] columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        readonly PropertyInfo[] inserted;
        readonly PropertyInfo key;
        readonly List<T> inserts = new List<T>(), deletes = new List<T>();
        Dictionary<T, object[]> loaded;

        internal Table(DataContext context)
        {
            this.context = context;
            key = columns.First(p => p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
            inserted = columns.Where(c => !c.GetCustomAttribute<ColumnAttribute>().IsDbGenerated).ToArray();
        }

        public void InsertOnSubmit(T entity) { inserts.Add(entity); }
        public void DeleteOnSubmit(T entity)
        {
            if (loaded == null || !loaded.ContainsKey(entity)) throw new InvalidOperationException("Cannot remove an entity that has not been attached.");
            deletes.Add(entity);
        }

        /// <summary>
        /// Reads the whole table once and replays that cache on later enumerations, with LINQ
        /// filtering in memory; real LINQ to SQL runs a translated SQL query each time.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (loaded == null)
            {
                loaded = new Dictionary<T, object[]>();
                using (var connection = context.Open())
                using (var reader = Command(connection, "SELECT " + string.Join(",", columns.Select(c => c.Name)) + " FROM " + name).ExecuteReader())
                    while (reader.Read())
                    {
                        var entity = Activator.CreateInstance<T>();
                        for (int i = 0; i < columns.Length; i++) columns[i].SetValue(entity, reader.IsDBNull(i) ? null : reader.GetValue(i));
                        loaded[entity] = Values(entity);
                    }
            }
            return loaded.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        void ITable.Submit(MySqlConnection connection)
        {
            foreach (var entity in inserts)
            {
                var insert = Command(connection, "INSERT INTO " + name + " (" + string.Join(",", inserted.Select(c => c.Name)) + ") VALUES (" + string.Join(",", inserted.Select(c => "@" + c.Name)) + ")", entity, inserted);
                insert.ExecuteNonQuery();
                if (!inserted.Contains(key)) key.SetValue(entity, Convert.ChangeType(insert.LastInsertedId, key.PropertyType));
            }
            foreach (var entity in deletes)
                Command(connection, "DELETE FROM " + name + " WHERE " + key.Name + "=@" + key.Name, entity, key).ExecuteNonQuery();
            if (loaded != null)
                foreach (var entity in loaded.Keys.ToList())
                    if (!loaded[entity].SequenceEqual(Values(entity)))
                    {
                        // Matches on the key alone; the real class by default also checks original
                        // column values and throws ChangeConflictException when none match.
                        Command(connection, "UPDATE " + name + " SET " + string.Join(",", columns.Select(c => c.Name + "=@" + c.Name)) + " WHERE " + key.Name + "=@" + key.Name, entity, columns).ExecuteNonQuery();
                        loaded[entity] = Values(entity);
                    }
            inserts.Clear();
            deletes.Clear();
        }

        object[] Values(T entity) { return columns.Select(c => c.GetValue(entity)).ToArray(); }

        static MySqlCommand Command(MySqlConnection connection, string sql, T entity = null, params PropertyInfo[] set)
        {
            var command = new MySqlCommand(sql, connection);
            foreach (var c in set) command.Parameters.AddWithValue("@" + c.Name, c.GetValue(entity));
            return command;
        }
    }
}
