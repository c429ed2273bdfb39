/*
 * Hands out Log instances looked up either by a name string or by a Type.
 */
using System;

using log4net;

namespace Galvetix.Base.Logging
{
    public interface ILogManager
    {
        Log GetLogger(string name);

        Log GetLogger(Type type);
    }
}
