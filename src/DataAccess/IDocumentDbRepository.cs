/*
 * Declares a repository contract over a MongoDB collection of DocumentDbEntity types, with sync
 * and async add, bulk insert, query, update and delete members whose target is chosen by ObjectId,
 * by record or by predicate expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.DataAccess;

public interface IDocumentDbRepository<T> where T : DocumentDbEntity
{
    /// <summary>
    /// Exposes the driver's IMongoCollection so callers can use the driver directly, beyond the
    /// members declared here.
    /// </summary>
    IMongoCollection<T> MongoCollection { get; }
    void Add(T entity);
    IQueryable<T> GetList(Expression<Func<T, bool>> predicate = null);
    T GetById(ObjectId id);
    void AddMany(IEnumerable<T> entities);
    void Update(ObjectId id, T record);
    void Update(T record, Expression<Func<T, bool>> predicate);
    void Delete(ObjectId id);
    void Delete(T record);

    Task AddAsync(T entity);

    Task<IQueryable<T>> GetListAsync(Expression<Func<T, bool>> predicate = null);

    Task<T> GetByIdAsync(ObjectId id);

    Task AddManyAsync(IEnumerable<T> entities);

    Task UpdateAsync(ObjectId id, T record);

    Task UpdateAsync(T record, Expression<Func<T, bool>> predicate);

    Task DeleteAsync(ObjectId id);

    Task DeleteAsync(T record);

    bool Any(Expression<Func<T, bool>> predicate = null);

    Task InsertManyAsync(IEnumerable<T> entities);
    void InsertMany(IEnumerable<T> entities);
}
