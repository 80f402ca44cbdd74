/*
 * Maps a genre row by name. FindByName returns the first genre whose name matches, or null when
 * the query finds none.
 */
using ZALNOMEX.LightOne;

namespace MvcMusicStore.Models {
    [DBTable("genre")]
    public class Genre : MyObject<Genre> {
        [DBField("name")]
        public string Name { get; set; }

        public static Genre FindByName(string name) {
            var found = FindBySql("SELECT id, class_name FROM genre WHERE name = {0}", name);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
