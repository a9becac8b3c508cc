/*
 * One reported bus location: coordinates kept as invariant-format strings, the report time, the
 * reporting client's id and the bus id.
 */
using System;

namespace projet11.Views
{
    public partial class Position
    {
        public int PositionId { get; set; }
        public string Long { get; set; }
        public string Lat { get; set; }
        public System.DateTime Time { get; set; }
        public System.DateTime Date { get; set; }
        public int UserId { get; set; }
        public int BusId { get; set; }
    }
}
