using System.Collections.Generic;

namespace projet11.Views
{
    public partial class Station
    {
        public Station()
        {
            // Buses starts as an empty set, so it is not null after construction.
            this.Buses = new HashSet<Buse>();
        }

        public int StationId { get; set; }
        public string Desig { get; set; }
        /// <summary>
        /// Stored as strings with a dot as decimal separator; the map page skips a station whose
        /// coordinates don't parse so.
        /// </summary>
        public string Long { get; set; }
        public string Lat { get; set; }

        public virtual ICollection<Buse> Buses { get; set; }
    }
}
