/*
 * Abstract entity base with a long Id and the domain-event list.
 */
using Newtonsoft.Json;

namespace Lorvevia.Core.Entities;

public abstract class CassDbEntity : BaseEntity<long>, IEntity;
