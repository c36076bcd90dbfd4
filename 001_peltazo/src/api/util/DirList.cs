/*
 * Holds one directory-listing entry, with every field kept as text.
 */
namespace peltazo.api.util
{
    public struct DIRLIST
    {
        public string type;
        public string size;
        public string datetime;
        public string name;
    }
}
