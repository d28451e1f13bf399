/*
 * Records a one-time code sent to an external user ID through a given provider, with flags for
 * sending and use, plus tracking and soft-delete dates.
 */
using Lorvevia.Core.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// MobileLogin's table corresponding property
/// </summary>
public class MobileLogin : BaseEntity, ISoftDelete, ITrackable
{
    public AuthenticationProviderType Provider { get; set; }  // e.g. "Sms", "WhatsApp"
    public string ExternalUserId { get; set; }
    /// <summary>
    /// Stored as an int, so a code such as 004512 keeps only 4512.
    /// </summary>
    public int Code { get; set; }
    public DateTime SendDate { get; set; }
    public bool IsSend { get; set; }
    public bool IsUsed { get; set; }
    public DateTime? DeleteDate { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? UpdateDate { get; set; }

}
