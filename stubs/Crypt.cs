// STAND-IN, not the real Crypt.
// The real class separates and decodes the program's own map page, which ships hidden in
// gmap.ico. That page is kept from readers on purpose, so this stand-in decodes nothing and no
// gmap.ico ships: Separation reports that nothing was separated, and MainWindow then loads an
// empty page.
namespace ControlLibrary
{
    public static class Crypt
    {
        public static bool Separation(string source, string dest)
        {
            return false;
        }

        public static string DecryptUTF8(string path, string key)
        {
            return string.Empty;
        }
    }
}
