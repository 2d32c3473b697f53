/*
 * A request body carrying zone IDs and a flag, serialized under DataContract rules so only
 * DataMember properties are included.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Infrastructure.Requests;

[DataContract]
public class UserZoneLoginRequest
{
    [DataMember]
    public List<long> ObbezoWABZoneIDs { get; set; }
    [DataMember]
    public bool IsLogUserIntoZones { get; set; }

    /// <summary>
    /// Leaves ObbezoWABZoneIDs null until a caller assigns a list.
    /// </summary>
    public UserZoneLoginRequest()
    {
    }
}
