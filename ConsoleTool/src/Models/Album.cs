/*
 * Maps an album row to its artist and genre references, title, price and art URL columns. It makes
 * the inherited Save callable publicly, with or without a transaction.
 */
using System.Data;
using ZALNOMEX.LightOne;

namespace MvcMusicStore.Models {
    [DBTable("album")]
    public class Album : MyObject<Album>, ISave<Album> {
        [DBField("artist_id")]
        public Artist Artist { get; set; }

        [DBField("genre_id")]
        public Genre Genre { get; set; }

        [DBField("title")]
        public string Title { get; set; }

        [DBField("price")]
        public decimal Price { get; set; }

        [DBField("album_art_url")]
        public string AlbumArtUrl { get; set; }

        public new void Save() {
            base.Save();
        }

        public new void Save(IDbTransaction trx) {
            base.Save(trx);
        }
    }
}
