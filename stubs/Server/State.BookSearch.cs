// Part of the game server stand-in: the catalogue that book/search answers from (made-up titles), as both search engines give it.
namespace Server;

public class CatalogueBook
{
	public int Num;	// 1700-1799: googleID "gb<Num>", naverID "nv<Num>", ISBNs from it
	public string Title, Author, Publisher, Published, ReadLink, GoogleID;
	public string Isbn13 => "979000000" + Num;
	public string Isbn10 => "000000" + Num;
	public string NaverID => "nv" + Num;
}

public partial class ServerState
{
	public List<CatalogueBook> Catalogue = new();

	// Twelve titles hold "the" (two result pages); 1713 is the reader's seeded book 1 ("GOOG:seed1").
	static void SeedBookSearch(ServerState s, long now)
	{
		string[,] c = {
			{ "The Quiet Orchard", "Pell Anders", "Harbor Lane Books" }, { "The Glass Meridian", "Nola Fenwick", "Harbor Lane Books" },
			{ "The Salt Road Atlas", "Ivo Strand", "Northwind House" }, { "The Last Tram Home", "Dara Kell", "Northwind House" },
			{ "Under the Linden", "Mira Solberg", "Quillstone" }, { "The Paper Lantern Club", "Ansel Rook", "Quillstone" },
			{ "Notes from the Tide Pool", "Wren Ashby", "Harbor Lane Books" }, { "The Clockmaker's Winter", "Juno Varga", "Northwind House" },
			{ "The Orchid Ledger", "Tess Arden", "Quillstone" }, { "After the Long Thaw", "Bram Ostler", "Harbor Lane Books" },
			{ "The Hollow Beacon", "Cyra Holt", "Northwind House" }, { "Small Hours", "Pell Anders", "Quillstone" },
			{ "The Lighthouse Keeper", "Mara Quill", "Example Press" } };
		for (int i = 0; i < c.GetLength(0); i++)
			s.Catalogue.Add(new CatalogueBook { Num = 1701 + i, Title = c[i, 0], Author = c[i, 1], Publisher = c[i, 2], Published = (2001 + i) + "-03-14",
				GoogleID = i == 12 ? "seed1" : "gb" + (1701 + i), ReadLink = i == 1 ? "read/1702" : null });
	}
}
