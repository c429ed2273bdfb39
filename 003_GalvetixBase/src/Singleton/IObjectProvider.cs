/*
 * Resolves instances by type, optionally by name, checks whether they exist, and opens or ends
 * scopes.
 */
using System;

namespace Galvetix.Base.Singleton
{
    public interface IObjectProvider
    {
        T GetInstance<T>();
        T GetInstance<T>(string instanceName);
        object GetInstance(Type type);

        bool Exists<T>();
        bool Exists<T>(string instanceName);

        void EndScope();
        void NewScope();
    }
}
