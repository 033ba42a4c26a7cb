namespace ChristmasAdults
{
    public class Song
    {
        /// <summary>Position in the assets folder's list; fav.txt stores it.</summary>
        public int Index { get; set; }
        /// <summary>The asset's file name under "files".</summary>
        public string Name { get; set; }
        public string SimpleName { get; set; }
        public string Picture { get; set; }
        public bool Fav { get; set; }
        public string FavImage { get; set; }
    }
}
