/*
 * Declares an empty class with no properties or behaviour in this namespace.
 */
namespace Obbezo.WM.Models.WorksOrders
{
    public class WorksOrderAllocation
    {

    }
}
