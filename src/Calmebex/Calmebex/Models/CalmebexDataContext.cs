/*
 * Maps three database tables, users, Rooms and reservations, onto plain classes through LINQ to
 * SQL attributes, with column names taken from the property names. The data context opens them
 * with the connection string named CalmebexConnectionString from the application's configuration,
 * and each table property calls GetTable on that one context instance.
 */
using System;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Calmebex.Models
{
    public class CalmebexDataContext : DataContext
    {
        /// <summary>
        /// If the configuration has no entry of that name, the indexer yields null and construction
        /// fails with a NullReferenceException.
        /// </summary>
        public CalmebexDataContext() : base(ConfigurationManager.ConnectionStrings["CalmebexConnectionString"].ConnectionString) { }
        public Table<user> users { get { return GetTable<user>(); } }
        public Table<Room> Rooms { get { return GetTable<Room>(); } }
        public Table<reservation> reservations { get { return GetTable<reservation>(); } }
    }

    [Table(Name = "users")]
    public class user
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
        [Column] public string firstname { get; set; }
        [Column] public string lastname { get; set; }
        [Column] public string email { get; set; }
        [Column] public string password { get; set; }
        [Column] public string address { get; set; }
        [Column] public int mobile { get; set; }
        [Column] public string cnic { get; set; }
        [Column] public string sex { get; set; }
        [Column] public string path { get; set; }
    }

    [Table(Name = "Rooms")]
    public class Room
    {
        /// <summary>
        /// Unlike the other two keys, this one is not database-generated, so code that inserts a
        /// Room must set Id itself.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int Id { get; set; }
        [Column] public string category { get; set; }
        [Column] public string price { get; set; }
    }

    [Table(Name = "reservations")]
    public class reservation
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
        [Column] public int room_id { get; set; }
        [Column] public int user_id { get; set; }
        [Column] public DateTime date_f { get; set; }
        [Column] public DateTime date_t { get; set; }
    }
}
