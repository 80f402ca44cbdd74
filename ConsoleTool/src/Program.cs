/*
 * Builds a new album linked to an artist and a genre fetched by name, then persists it through the
 * data layer's Save call.
 */
using MvcMusicStore.Models;
using ZALNOMEX.LightOne;

namespace ConsoleTool {
    class Program {
        static void Main(string[] args) {
            var artists = MyObject<Artist>.FindAll();

            var album = new Album {
                Artist = Artist.FindByName("Ira!"),
                Genre = Genre.FindByName("Pop"),
                Title = "Vivendo e Não Aprendendo",
                Price = 10.0M,
                AlbumArtUrl = "http://upload.wikimedia.org/wikipedia/pt/e/e9/Ira%21.jpg"
            };

            // Save runs only after every property is set in the initializer, so the stored record
            // includes the artist, genre, title, price and art link.
            album.Save();
        }
    }
}
