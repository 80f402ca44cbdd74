/*
 * Maps an artist row by name. FindByName returns the first artist whose name matches, or null when
 * the query finds none.
 */
using ZALNOMEX.LightOne;

namespace MvcMusicStore.Models {
    [DBTable("artist")]
    public class Artist : MyObject<Artist> {
        [DBField("name")]
        public string Name { get; set; }

        public static Artist FindByName(string name) {
            var found = FindBySql("SELECT id, class_name FROM artist WHERE name = {0}", name);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
