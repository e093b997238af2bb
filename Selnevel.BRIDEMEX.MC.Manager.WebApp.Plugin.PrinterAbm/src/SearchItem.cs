namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    /// <summary>
    /// An item with the two texts a table's like filters match on (an address's name and phonetic name),
    /// named as the filters name them once their "Address." prefix is removed.
    /// </summary>
    public class SearchItem<TNAME, TFURIGANA, TINSTANCE>
    {
        public SearchItem(TNAME i_name, TFURIGANA i_furigana, TINSTANCE i_instance)
        {
            Name = i_name;
            Furigana = i_furigana;
            Instance = i_instance;
        }

        public TNAME Name { get; }

        public TFURIGANA Furigana { get; }

        public TINSTANCE Instance { get; }
    }
}
