/*
 * Creates objects by type, optionally by key, and reports whether a type or a type-and-key pair is
 * known.
 */
namespace DentalConfig.Services
{
    using System;

    public interface IObjectFactoryService
    {
        object Create(Type type);

        bool ContainsKey(Type type,object key);

        bool ContainsKey(Type type);

        TObject Create<TObject>(object key) where TObject : class;

        object Create(Type type,object key);

        TObject Create<TObject>() where TObject : class;
    }
}
