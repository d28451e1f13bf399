using MongoDB.Bson;

namespace Lorvevia.Core.Entities;

/// <summary>
/// Base of the documents kept by IDocumentDbRepository, keyed by ObjectId.
/// </summary>
public abstract class DocumentDbEntity
{
    public ObjectId Id { get; set; }
}
