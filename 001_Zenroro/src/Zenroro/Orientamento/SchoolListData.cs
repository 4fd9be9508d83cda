/*
 * Static slots holding the school list data and the currently loaded school.
 */
namespace Zenroro.Orientamento
{
    public static class SchoolListData
    {
        public static SchoolList SchoolData;
        public static School LoadedSchool;
    }
}
