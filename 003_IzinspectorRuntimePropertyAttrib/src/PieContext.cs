/*
 * Three named contexts whose values follow declaration order: General 0, Create 1, Utility 2.
 */
namespace Izinspector.Runtime.PropertyAttributes
{
    #region uiPieContext
    public enum PieContext
    {
        General,
        Create,
        Utility
    }
    #endregion
}
