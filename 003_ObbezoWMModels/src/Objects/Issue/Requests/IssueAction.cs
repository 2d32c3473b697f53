/*
 * Two-value enum marking an action as either an issue or a return.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obbezo.WM.Models.Objects.Issue.Requests;

public enum IssueAction
{
    Issue,
    Return
}
