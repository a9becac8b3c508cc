/*
 * A bus with its designation; its station set starts empty, so a new Buse never has null Stations.
 */
using System.Collections.Generic;

namespace projet11.Views
{
    public partial class Buse
    {
        public Buse()
        {
            this.Stations = new HashSet<Station>();
        }

        public int BusId { get; set; }
        public string Desig { get; set; }

        public virtual ICollection<Station> Stations { get; set; }
    }
}
