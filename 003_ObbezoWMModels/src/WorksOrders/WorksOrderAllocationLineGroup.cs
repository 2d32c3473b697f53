/*
 * Wraps a list of works order allocation lines in an observable object, so a view can bind to them
 * as one group.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace Obbezo.WM.Models.WorksOrders
{
    public class WorksOrderAllocationLineGroup : ObservableObject
    {
        public List<WorksOrderAllocationLine> WorksOrderAllocationGroup { get; }

        public WorksOrderAllocationLineGroup(List<WorksOrderAllocationLine> WorksOrderAllocationLineList)
        {
            // Keeps the caller's list reference, so later edits to that list show through the
            // group without any change notification.
            WorksOrderAllocationGroup = WorksOrderAllocationLineList;
        }
    }
}
