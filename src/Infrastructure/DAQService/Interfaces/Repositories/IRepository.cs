/*
 * Generic data access for reference types. Queries return all entities, one match, all matches of
 * a LINQ predicate, or one entity by int id. Commands add or update an entity; there is no delete.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;


namespace Infrastructure.DaqService.Interfaces.Repositories
{
    public interface IRepository<T> where T : class
    {
        #region Queries

        IEnumerable<T> All();

        T FindBy(Expression<Func<T, bool>> expression);

        IEnumerable<T> FilterBy(Expression<Func<T, bool>> expression);

        T GetById(int id);

        #endregion

        #region Commands

        void Add(T entity);

        void Update(T entity);

        #endregion
    }
}
