/*
 * Plain containers for a list of game entries, each holding version, id, title, scene, a numeric
 * category and availability as text.
 */
namespace ObvoFen
{
    public class ArcadeGameList
    {
        public System.Collections.Generic.List<ArcadeGameData> Games = new System.Collections.Generic.List<ArcadeGameData>();
    }

    public class ArcadeGameData
    {
        public int Version;
        public int ID;
        public string Title;
        public string Scene;
        public int Category;
        public string IsAvailable;
    }
}
