/*
 * Translation states: New (0), Suggested (1) and Approved (2).
 */
namespace Lorvevia.Core.Enums;

public enum TranslateStatus
{
    New,
    Suggested,
    Approved
}
