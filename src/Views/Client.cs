/*
 * A client record; the report page matches key1 against the stored settings key to find ClientId.
 */
namespace projet11.Views
{
    class Client
    {
        public int ClientId { get; set; }
        public string key1 { get; set; }
        public string Key2 { get; set; }
        public int Point { get; set; }
    }
}
