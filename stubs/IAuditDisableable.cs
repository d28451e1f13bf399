// Stand-in for the audit package's IAuditDisableable, which no registry serves. The caller's
// DbContext implements it; AuditDisableAspectAttribute turns auditing off through it.
namespace LorveVia.Audit.Core.Abstracts;

public interface IAuditDisableable
{
    bool IsAuditDisabled { get; set; }
}
