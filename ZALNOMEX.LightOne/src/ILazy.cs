/*
 * Internal contract for a MyObject reference set by Id or value, with Load overloads, optional
 * transaction and loading events.
 */
using System;
using System.Data;

namespace ZALNOMEX.LightOne
{
    internal interface ILazy
    {
        event TransactionHandler Loaded;
        event TransactionHandler Loading;
        System.Type Type { get; }
        MyObject Value { get; }
        Guid Id { get; }
        void Set(Guid id);
        void Set(MyObject value);
        void Load();
        void Load(IDbTransaction trx);
    }
}
