/*
 * Maps one SQLite table row through attributes, and the database assigns Id on insert.
 */
using System;
using SQLite;

namespace lanraVel
{
    public class Record
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ProdW { get; set; }
        public int ConsW { get; set; }
        public int Stato { get; set; }
        public DateTime DataInserimento { get; set; }
        public float Temp { get; set; }
        public float DS1 { get; set; }
        public float DS2 { get; set; }
    }
}
